namespace DataInterfaces
{
    /// <summary>
    /// Immutable: Type, Message and Drawing are set only in the constructor.
    /// </summary>
    public class DataValidationResult
    {
        /// <summary>
        /// Tipos de validación posibles.
        /// </summary>
        public enum DataValidationResultType
        {
            /// <summary>
            /// WARNING and ERROR take the implicit values 1 and 2, so any stored or compared
            /// numbers depend on this order.
            /// </summary>
            INFO = 0,
            WARNING,
            ERROR,
        }

        /// <summary>
        /// Tipo de mensaje
        /// </summary>
        public DataValidationResultType Type { get; private set; }

        /// <summary>
        /// Mensaje.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Recurso gráfico para mostrar en los mensajes.
        /// </summary>
        public string Drawing { get; private set; }


        public DataValidationResult(DataValidationResultType type, string message, string drawing)
        {
            Type = type;
            Message = message;
            Drawing = drawing;
        }
    }
}
