/*
 * Wraps an execute delegate that returns an int and an optional predicate behind IRelayCommand, so
 * callers can run a command without knowing its handler.
 */
using CommandRequestInterfaces;

namespace CommandRequest
{
    public class RelayCommand<T> : IRelayCommand<T>
    {
        public delegate int ExecuteHandler(T parameters);
        public delegate bool CanExecuteHandler(T parameters);

        private ExecuteHandler execute;
        private CanExecuteHandler canExecute;

        public RelayCommand(ExecuteHandler execute, CanExecuteHandler canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Calls the execute delegate at once without consulting CanExecute. Callers that need the
        /// guard call CanExecute first.
        /// </summary>
        public int Execute(T parameters)
        {
            return execute(parameters);
        }

        public bool CanExecute(T parameters)
        {
            // With no predicate supplied, every parameter value is allowed.
            if (this.canExecute == null)
            {
                return true;
            }

            return this.canExecute(parameters);
        }
    }
}
