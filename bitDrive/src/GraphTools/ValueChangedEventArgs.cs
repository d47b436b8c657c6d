/*
 * Event data carrying a previous and a new value of any type T, both fixed at construction and
 * exposed read-only.
 */
namespace GraphTools
{
    using System;
    using System.Windows;

    public sealed class ValueChangedEventArgs<T> : EventArgs
    {
        private readonly T oldValue;
        private readonly T newValue;

        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            this.oldValue = oldValue;
            this.newValue = newValue;
        }

        public T OldValue
        {
            get { return oldValue; }
        }

        public T NewValue
        {
            get { return newValue; }
        }
    }
}
