using System;
using System.Windows.Input;

namespace edge
{
    /// <summary>
    /// Command whose action and can-execute test are assigned after it is made; with no test it
    /// can always run. ChangeCanExecute tells bound buttons to ask again.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public Action<object> OnExecute { get; set; }
        public Func<object, bool> OnCanExecute { get; set; }

        public bool CanExecute(object parameter)
        {
            return OnCanExecute == null || OnCanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            OnExecute?.Invoke(parameter);
        }

        public void ChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
