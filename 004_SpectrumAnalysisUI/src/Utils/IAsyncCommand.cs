/*
 * Command contracts that add awaitable execution to ICommand, in parameterless and typed-parameter
 * forms.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace SpectrumAnalysis.UI.Utils
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
        bool CanExecute();
    }

    public interface IAsyncCommand<in T> : ICommand
    {
        Task ExecuteAsync(T parameter);
        bool CanExecute(T parameter);
    }
}
