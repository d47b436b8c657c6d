/*
 * Wraps a predicate and an action as a WPF command and passes the command parameter straight to
 * each. The class never raises enablement changes itself; WPF re-queries them through the
 * CommandManager.
 */
#region - Namespaces -
using System;
using System.Windows.Input;
#endregion

namespace Controls.Wizard
{
    public class RelayCommand : ICommand
    {
        #region - Private data -
        private readonly Predicate<object> canExecute;
        private readonly Action<object> execute;
        #endregion

        #region - Constructors -
        /// <summary>
        /// Neither delegate is checked for null, so a null one throws when CanExecute or Execute is
        /// first called.
        /// </summary>
        public RelayCommand(Predicate<object> canExecute, Action<object> execute)
        {
            this.canExecute = canExecute; 
            this.execute = execute; 
        }
        #endregion

        #region - ICommand -

        #region - CanExecuteChanged -
        public event EventHandler CanExecuteChanged
        {
            // Handlers join RequerySuggested, so WPF re-evaluates CanExecute after its own input
            // and focus changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        #endregion

        #region - CanExecute -
        public bool CanExecute(object parameter)
        {
            return canExecute(parameter); 
        }
        #endregion

        #region - Execute -
        public void Execute(object parameter)
        {
            execute(parameter);
        }
        #endregion

        #endregion
    }
}
