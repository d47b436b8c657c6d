using System;

namespace DataModels
{
    /// <summary>
    /// CRC-16 is a 16-bit cyclic redundancy check to detect accidental changes to data.
    /// It is most commonly used in embedded systems such as modems, and in computer networks.
    /// There are many main variants, including CRC-16-IBM, CRC-16-CCITT, CRC-16-ANSI and MODBUS.
    /// </summary>
    public static class Crc16
    {
        // Формат полинома по умолчанию 0xA001 == Reverse of 0x8005.
        private const ushort default_polynomial = 0xA001;

        /// <summary>
        /// Расчет контрольной суммы.
        /// </summary>
        /// <param name="bytes"> Поток данных, по которым рассчитывается контрольная сумма.</param>
        /// <param name="polynomial"> Полином.</param>
        /// <returns> Возвращает значение контрольной суммы. </returns>
        public static ushort ComputeChecksum(Byte[] bytes, ushort polynomial = default_polynomial)
        {
            // Start value 0, bits taken least significant first, and no final XOR. An empty array
            // returns 0.
            ushort crc = 0;
            // The table is shared and rebuilt on every call, so it always holds the entries for
            // the polynomial passed last.
            ComputeTable(polynomial);

            for (int i = 0; i < bytes.Length; ++i)
            {
                // The data byte, XORed with the low byte of the running CRC, selects the table
                // entry.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }

            return crc;
        }

        private static void ComputeTable(ushort polynomial)
        {
            ushort crc;
            ushort value;
            ushort i;
            for (i = 0; i < table.Length; i++)
            {
                crc = 0;
                value = i;

                for (byte j = 0; j < 8; ++j)
                {
                    // Shifting right makes this the reflected form of the algorithm, so any
                    // polynomial passed in must already be bit-reversed.
                    if (((crc ^ value) & 1) != 0)
                    {
                        unchecked
                        {
                            crc = (ushort)((crc >> 1) ^ polynomial);
                        }
                    }
                    else crc >>= 1;

                    value >>= 1;
                }

                table[i] = crc;
            }
        }

        private static readonly ushort[] table = new ushort[256];

    }
}
