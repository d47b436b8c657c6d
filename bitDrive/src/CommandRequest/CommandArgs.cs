namespace CommandRequest
{
    /// <summary>
    /// Virtual class that offers a template for sent command arguments
    /// </summary>
    public abstract class CommandArgs
    {
        #region Protected constructors

        /// <summary>
        /// Protected constructor to ensure that it is not directly instanciated
        /// </summary>
        protected CommandArgs()
        {
        }

        #endregion
    }

    /// <summary>
    /// Virtual class that offers a template for request response
    /// </summary>
    public abstract class RequestArgs
    {
        #region Protected constructors

        /// <summary>
        /// Protected constructor to ensure that it is not directly instanciated
        /// </summary>
        protected RequestArgs()
        {
        }

        #endregion
    }
}
