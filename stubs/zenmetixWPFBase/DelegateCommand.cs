// Stand-in for the maker's WPF base library (WPF): a command that runs an action and can always execute.
using System;
using System.Windows.Input;

namespace zenmetixWPFBase.WPF
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> mExecute__;

        public DelegateCommand(Action<object> execute)
        {
            mExecute__ = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            mExecute__(parameter);
        }
    }
}
