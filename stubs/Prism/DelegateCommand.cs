// Stand-in for Prism 4's DelegateCommand (Microsoft.Practices.Prism.Commands), which is not served.
// Written from the callers in 031: a command that runs the given action, with an optional
// can-execute check (true without one).
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter) => canExecuteMethod == null || canExecuteMethod(parameter);

        public void Execute(T parameter) => executeMethod(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter == null ? default(T) : (T)parameter);

        void ICommand.Execute(object parameter) => Execute(parameter == null ? default(T) : (T)parameter);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
            : base(o => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : o => canExecuteMethod())
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod));
            }
        }
    }
}
