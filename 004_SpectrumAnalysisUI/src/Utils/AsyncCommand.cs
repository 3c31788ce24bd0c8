using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SpectrumAnalysis.UI.Utils;

/// <summary>
/// Command whose action is asynchronous; it refuses to start again while a run is still in
/// progress.
/// </summary>
public sealed class AsyncCommand : IAsyncCommand
{
    private readonly Func<bool>? _canExecute;
    private readonly IErrorHandler? _errorHandler;
    private readonly Func<Task> _execute;

    private bool _isExecuting;

    public AsyncCommand(
        Func<Task> execute,
        Func<bool>? canExecute = null,
        IErrorHandler? errorHandler = null)
    {
        _execute = execute;
        _canExecute = canExecute;
        _errorHandler = errorHandler;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute()
    {
        // A running action blocks re-entry regardless of the caller's predicate; with no predicate
        // the command is enabled whenever idle.
        return !_isExecuting && (_canExecute?.Invoke() ?? true);
    }

    public async Task ExecuteAsync()
    {
        if (CanExecute())
        {
            try
            {
                // The flag is set before notifying so that bound controls read CanExecute as false
                // and disable themselves during the run.
                _isExecuting = true;
                RaiseCanExecuteChanged();

                // Resumes on the captured context so that the finally block and its notification
                // run on the UI thread.
                await _execute().ConfigureAwait(true);
            }
            finally
            {
                // Raised in the finally, so controls are enabled again when the action throws.
                _isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }
        else
        {
            // Raised even when the command could not execute, so listeners always re-query after
            // an attempt.
            RaiseCanExecuteChanged();
        }
    }

    public void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Explicit implementation to support Fire and forget async void delegate.</summary>
    bool ICommand.CanExecute(object? parameter)
    {
        return CanExecute();
    }

    /// <summary>Explicit implementation to support Fire and forget async void delegate.</summary>
    void ICommand.Execute(object? parameter)
    {
        // Exceptions from the action surface here through the error handler; with no handler they
        // are swallowed.
        ExecuteAsync().FireAndForgetSafeAsync(_errorHandler);
    }
}
