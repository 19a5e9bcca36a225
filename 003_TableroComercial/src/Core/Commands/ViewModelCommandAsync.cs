using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Tablero_Comercial.Core.Commands
{
    /// <summary>
    /// An <see cref="ICommand"/> that executes an asynchronous <see cref="Func{TResult}"/>.
    /// </summary>
    internal class ViewModelCommandAsync : ICommand
    {
        /// <summary>
        /// Set while an execution is pending so CanExecute turns false and controls disable,
        /// stopping a second concurrent run.
        /// </summary>
        private bool executingCommand = false;
        private readonly Func<object, Task> _executeAsync;
        private readonly Predicate<object> _canExecute;
        private readonly Func<object, Task<bool>> _canExecuteAsync;
        public ViewModelCommandAsync(Func<object, Task> executeAsync)
        {
            _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecute = null;
            _canExecuteAsync = null;
        }
        // With a CanExecute function.
        public ViewModelCommandAsync(Func<object, Task> executeAsync, Predicate<object> canExecute)
        {
            _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecute = canExecute;
            _canExecuteAsync = null;
        }

        public ViewModelCommandAsync(Func<object, Task> executeAsync, Func<object, Task<bool>> canExecuteAsync)
        {
            _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecuteAsync = canExecuteAsync;
            _canExecute = null;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        /// <summary>
        /// An asynchronous check is waited on synchronously, blocking the calling thread until it
        /// finishes; it runs on a pool thread, so its continuations never wait for that thread.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            var canExecute = false;


            var task = _canExecuteAsync == null ? null : Task.Run(() => _canExecuteAsync(parameter));
            if (task != null)
            {
                canExecute = task.GetAwaiter().GetResult();
            }
            else
            {
                var boolResult = _canExecute?.Invoke(parameter);
                if (boolResult != null)
                {
                    canExecute = boolResult.GetValueOrDefault();
                }
                else
                {
                    canExecute = true;
                }
            }
            // Even an enabled check reports false while a previous execution is still running.
            return canExecute && !executingCommand;
        }
        /// <summary>
        /// If the awaited task faults, executingCommand is still reset so the command is enabled
        /// again; the exception surfaces on the captured context because this is async void.
        /// </summary>
        public async void Execute(object parameter)
        {
            executingCommand = true;
            try
            {
                if (_executeAsync != null)
                {
                    await _executeAsync(parameter);
                }
            }
            finally
            {
                executingCommand = false;
            }
        }
    }

}
