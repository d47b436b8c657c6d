/*
 * Holds a growable byte sequence in a List<byte> and exposes indexed access, append, insert,
 * removal and copying out. Both constructors create the list, and each member checks it for null
 * before use, throwing NullReferenceException in that case. The indexer and Remove check the index
 * themselves and throw IndexOutOfRangeException for any index outside 0 to Count-1.
 */
using System;
using System.Collections.Generic;

namespace Link
{
    public class SmartByteArray
    {
        private List<byte> data;

        public byte this[int index]
        {
            get
            {
                if (data != null)
                {
                    if (0 <= index && index < data.Count)
                    {
                        return data[index];
                    }
                    else
                    {
                        throw new System.IndexOutOfRangeException();
                    }
                }
                else
                {
                    throw new System.NullReferenceException();
                }
            }
            set
            {
                if (data != null)
                {
                    if (0 <= index && index < data.Count)
                    {
                        data[index] = value;
                    }
                    else
                    {
                        throw new System.IndexOutOfRangeException();
                    }
                }
                else
                {
                    throw new System.NullReferenceException();
                }
            }
        }

        public SmartByteArray()
        {
            data = new List<byte>();
        }

        /// <summary>
        /// Copies the given bytes, so later changes to the source array do not affect this object;
        /// a null array makes AddRange throw ArgumentNullException.
        /// </summary>
        public SmartByteArray(byte[] data)
        {
            this.data = new List<byte>();
            this.data.AddRange(data);
        }

        public int GetLength()
        {
            if (data != null)
            {
                return data.Count;
            }
            else
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Returns a new array on each call, so callers may change it without touching the stored
        /// bytes.
        /// </summary>
        public byte[] GetArray()
        {
            if (data != null)
            {
                return data.ToArray();
            }
            else
            {
                throw new System.NullReferenceException();
            }
        }

        public void Add(byte value)
        {
            if (data != null)
            {
                data.Add(value);
            }
            else
            {
                throw new System.NullReferenceException();
            }
        }

        public void Clear()
        {
            if (data != null)
            {
                data.Clear();
            }
            else
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Unlike Remove, this leaves the range check to List.Insert, which accepts an index equal
        /// to the length as an append and throws ArgumentOutOfRangeException outside 0 to Count.
        /// </summary>
        public void Insert(int index, byte value)
        {
            if (data != null)
            {
                data.Insert(index, value);
            }
            else
            {
                throw new System.NullReferenceException();
            }
        }

        public void Remove(int index)
        {
            if (data != null)
            {
                if (0 <= index && index < data.Count)
                {
                    data.RemoveAt(index);
                }
                else
                {
                    throw new System.IndexOutOfRangeException();
                }
            }
            else
            {
                throw new System.NullReferenceException();
            }
        }
    }
}
