/*
 * Wraps an untyped action and an optional predicate as a WPF ICommand whose CanExecuteChanged is
 * forwarded to CommandManager.RequerySuggested, so WPF re-queries it on input and focus changes
 * without an explicit call.
 */
using System;
using System.Windows.Input;

namespace Tablero_Comercial.Core.Commands
{
    class ViewModelCommand : ICommand
    {

        private readonly Action<object> _executeAction;

        private readonly Predicate<object> _canExecuteAction;

        public ViewModelCommand(Action<object> executeAction)
        {
            _executeAction = executeAction;
            _canExecuteAction = null;
        }

        public ViewModelCommand(Action<object> executeAction, Predicate<object> canExecuteAction)
        {
            _executeAction = executeAction;
            _canExecuteAction = canExecuteAction;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecuteAction == null || _canExecuteAction(parameter);
        }

        public void Execute(object parameter)
        {
            // The parameter is passed through uncast, so the action receives exactly what the
            // binding supplied.
            _executeAction(parameter);
        }
    }

}
