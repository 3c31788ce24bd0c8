/*
 * Lets a caller start a task without awaiting it; any exception it throws goes to the optional
 * handler, or is dropped when there is none.
 */
using System;
using System.Threading.Tasks;

namespace SpectrumAnalysis.UI.Utils;

public static class TaskUtilities
{
    public static async void FireAndForgetSafeAsync(this Task? task, IErrorHandler? handler = null)
    {
        if (task == null)
        {
            return;
        }

        try
        {
            await task.ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            handler?.HandleError(ex);
        }
    }
}
