/*
 * Wraps an action and an optional parameterless predicate as a WPF ICommand. CanExecuteChanged is
 * routed through CommandManager.RequerySuggested, so WPF re-checks the predicate on its own
 * requery cycles.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace VELMEVIK
{
    public class DelegateCommand : ICommand
    {
        Action<object> execute = null;
        Func<bool> canExecute = null;
        object param = null;

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always executable, and the parameter is ignored
            // either way.
            return this.canExecute == null || this.canExecute();
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // The action receives this command object, not the bound parameter, so it reads the
            // value given at construction through Param().
            this.execute(this);
        }

        public DelegateCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public DelegateCommand(Action<object> execute, Func<bool> canExecute, object param)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            this.param = param;
        }

        public object Param()
        {
            return this.param;
        }

    }

}
