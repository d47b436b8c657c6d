/*
 * Treats a byte stream as a chain of records: a length byte counting itself, an id byte and the
 * payload, with a single zero byte allowed between records. Example: {3, 0x01, 0x05} is one record
 * with id 0x01 and payload {0x05}. IsValidStream checks that the lengths end exactly at the stream
 * end, so an empty stream is valid; GetRecord copies the first matching payload and SetRecord
 * overwrites it.
 */
using System;
using System.Collections.Generic;

namespace Extensions
{
    public static class ChunkData
    {
        public static byte[] GetRecord(byte[] stream, byte id)
        {
            bool find = false;
            int pos = 0;
            byte[] result = null;

            while (!find && (pos < stream.Length))
            {
                if (stream[pos + 1] == id)
                {
                    result = new byte[stream[pos] - 2];
                    Array.Copy(stream, pos + 2, result, 0, result.Length);
                    find = true;
                }

                pos += stream[pos];
                if ((pos < stream.Length) && (stream[pos] == 0)) pos += 1;
                // Ends the scan when at most one byte remains, so stream[pos + 1] is not read past
                // the end on the next pass.
                if (pos >= (stream.Length - 1)) pos = stream.Length;
            }

            return result;
        }

        public static byte[] SetRecord(List<byte> stream, byte id, byte[] values)
        {
            bool find = false;
            int pos = 0;
            int startOffset = 0;
            int length = 0;

            while (!find && (pos < stream.Count))
            {
                if (stream[pos + 1] == id)
                {
                    length = stream[pos] - 2;
                    startOffset = pos + 2;
                    find = true;
                }

                pos += stream[pos];
                if ((pos < stream.Count) && (stream[pos] == 0)) pos += 1;
                if (pos >= (stream.Count - 1)) pos = stream.Count;
            }

            // A payload of different length leaves the stream untouched; the list is edited in
            // place and a copy returned.
            if (find && (length == values.Length))
            {
                stream.RemoveRange(startOffset, values.Length);
                stream.InsertRange(startOffset, values);
            }

            return stream.ToArray();
        }

        public static bool IsValidStream(byte[] stream)
        {
            int pos = 0;

            while (pos < stream.Length)
            {
                pos += stream[pos];
                if ((pos < stream.Length) && (stream[pos] == 0)) pos += 1;
            }

            return (pos == stream.Length);
        }

    }
}
