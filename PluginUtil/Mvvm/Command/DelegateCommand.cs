using System;
using System.Windows.Input;

namespace PluginUtil.Mvvm.Command
{
    /// <summary>
    /// The command PluginModelFactory emits into each &lt;Method&gt;Command property; Execute runs
    /// the method, with the command parameter when it takes one.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand(Action execute)
        {
            _execute = parameter => execute();
        }

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
