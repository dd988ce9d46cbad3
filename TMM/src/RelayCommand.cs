using System;
using System.Windows.Input;

namespace TMM
{
    /// <summary>
    /// Command that hands its parameter to the given action. It can always execute, so
    /// CanExecuteChanged is never raised.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
