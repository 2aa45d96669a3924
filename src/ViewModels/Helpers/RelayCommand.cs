using System;
using System.Diagnostics;
using System.Windows.Input;

namespace VelsaRen.BackupUtility.ViewModels.Helpers
{
    /// <summary>
    /// Passes command execution to delegates; with no predicate the command can always run.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// The constructor actually used. 
        /// </summary>
        /// <param name="execute">The action to invoke when the Command runs</param>
        /// <param name="canExecute">A predicate to determine if the Command is in an executable state.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this._execute = execute;
            this._canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameters)
        {
            return _canExecute == null || _canExecute(parameters);
        }

        /// <summary>
        /// Relies on the WPF CommandManager, so CanExecute is re-queried when WPF suggests it, not
        /// on demand.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameters)
        {
            _execute(parameters);
        }
    }
}
