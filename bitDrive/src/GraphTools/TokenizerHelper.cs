namespace GraphTools
{
    using System;
    using System.Globalization;

    internal static class TokenizerHelper
    {
        /// <summary>
        /// Returns ',' unless the decimal separator starts with ',', as in "1,5". In that case ';'
        /// is used so list items and decimals don't clash.
        /// </summary>
        public static Char GetNumericListSeparator(IFormatProvider provider)
        {
            Char numericSeparator = ',';

            // Get the NumberFormatInfo out of the provider, if possible
            // If the IFormatProvider doesn't not contain a NumberFormatInfo, then 
            // this method returns the current culture's NumberFormatInfo.
            NumberFormatInfo numberFormat = NumberFormatInfo.GetInstance(provider);

            // Is the decimal separator is the same as the list separator?
            // If so, we use the ";".
            if ((numberFormat.NumberDecimalSeparator.Length > 0) && (numericSeparator == numberFormat.NumberDecimalSeparator[0]))
            {
                numericSeparator = ';';
            }

            return numericSeparator;
        }
    }
}
