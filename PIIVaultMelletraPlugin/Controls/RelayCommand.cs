/*
 * Adapts a parameterless action to ICommand. CanExecute always returns true and CanExecuteChanged
 * is never raised, so a bound control stays enabled, and Execute ignores its parameter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace PIIVaultMelletraPlugin.Controls
{
    public class RelayCommand : ICommand
    {
        readonly Action _CommandAction;

        public RelayCommand(Action commandAction)
        {
            _CommandAction = commandAction ?? throw new ArgumentNullException(nameof(commandAction));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _CommandAction();
        }
    }
}
