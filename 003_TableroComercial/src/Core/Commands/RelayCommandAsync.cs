/*
 * Adapts a typed asynchronous action into a WPF ICommand whose enablement comes from a synchronous
 * predicate, an asynchronous predicate, or neither. Each constructor sets at most one of the two
 * checks, and CanExecute tries the asynchronous one first. Execute starts the action without
 * handing its task back, so callers cannot await it. Listeners re-query only when
 * RaiseCanExecuteChanged is called.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Tablero_Comercial.Core.Commands
{
    class RelayCommandAsync<T> : ICommand
    {
        private readonly Func<T, Task> _executeAsync;
        private readonly Predicate<T> _canExecute;
        private readonly Func<T, Task<bool>> _canExecuteAsync;

        public RelayCommandAsync(Func<T, Task> executeAsync)
        {
            _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecute = null;
            _canExecuteAsync = null;
        }
        // With a CanExecute function.
        public RelayCommandAsync(Func<T, Task> executeAsync, Predicate<T> canExecute)
        {
            _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecute = canExecute;
            _canExecuteAsync = null;
        }

        public RelayCommandAsync(Func<T, Task> executeAsync, Func<T, Task<bool>> canExecuteAsync)
        {
            _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecuteAsync = canExecuteAsync;
            _canExecute = null;
        }

        /// <summary>
        /// An asynchronous check is waited on synchronously here, which blocks the calling thread,
        /// normally the UI thread, until that task finishes; the check runs on a pool thread, so
        /// its continuations never wait for the blocked UI thread.
        /// </summary>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            var canExecute = false;


            // A null task means there is no asynchronous check, which sends the decision to the
            // synchronous predicate below.
            var task = _canExecuteAsync == null ? null : Task.Run(() => _canExecuteAsync((T)parameter));
            if (task != null)
            {
                canExecute = task.GetAwaiter().GetResult();
            }
            else
            {
                // The null-conditional call gives a null bool? when there is no predicate, and
                // that case enables the command; a predicate's false stays false.
                var boolResult = _canExecute?.Invoke((T)parameter);
                if(boolResult != null)
                {
                    canExecute = boolResult.GetValueOrDefault();
                }
                else
                {
                    canExecute = true;
                }
            }

            return canExecute;
        }

        /// <summary>
        /// It is async void to fit ICommand.Execute, so whoever calls Execute cannot see when the
        /// awaited action completes.
        /// </summary>
        public async void Execute(object parameter)
        {
            if(_executeAsync != null)
            {
                await _executeAsync((T)parameter);
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler CanExecuteChanged;
    }
}
