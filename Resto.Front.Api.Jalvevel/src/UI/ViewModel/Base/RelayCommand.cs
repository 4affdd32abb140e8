using System;
using System.Windows.Input;

namespace Resto.Front.Api.Jalvevel.UI.ViewModel.Base
{
    /// <summary>
    /// Command that runs an action with the command parameter, cast to T.
    /// </summary>
    internal class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }
}
