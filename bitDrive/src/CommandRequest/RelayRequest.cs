/*
 * Wraps a request delegate that returns an int status and fills an out response, plus an optional
 * predicate, behind IRelayRequest.
 */
using CommandRequestInterfaces;

namespace CommandRequest
{
    public class RelayRequest<T, TR> : IRelayRequest<T, TR>
    {
        public delegate int ExecuteHandler(T parameters, out TR response);

        public delegate bool CanExecuteHandler(T parameters);

        private ExecuteHandler execute;
        private CanExecuteHandler canExecute;

        public RelayRequest(ExecuteHandler execute, CanExecuteHandler canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Calls the delegate directly without consulting CanExecute. The response is whatever the
        /// delegate assigns to its out parameter.
        /// </summary>
        public int Execute(T parameters, out TR response)
        {
            return execute(parameters, out response);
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
