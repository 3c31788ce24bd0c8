/*
 * Declares one callback that receives exceptions to be handled.
 */
using System;

namespace SpectrumAnalysis.UI.Utils
{
    public interface IErrorHandler
    {
        void HandleError(Exception ex);
    }
}
