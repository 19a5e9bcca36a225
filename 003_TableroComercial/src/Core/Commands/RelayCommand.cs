/*
 * Wraps a typed action and an optional typed predicate as a WPF ICommand, casting the untyped
 * command parameter to T on each call; listeners are told to re-query only when
 * RaiseCanExecuteChanged is called.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Tablero_Comercial.Core.Commands
{
    class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        private readonly Predicate<T> canExecute;

        public RelayCommand(Action<T> execute)
        : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException("execute");
            this.canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled; otherwise the parameter is cast to
            // T before the predicate sees it.
            return this.canExecute == null || this.canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            this.execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler CanExecuteChanged;
    }
}
