/*
 * Carries the IData before and after a change to event handlers; both values are fixed at
 * construction.
 */
using System;

namespace DataInterfaces
{
    public class DataChangedEventArgs : EventArgs
    {
        public IData OldData
        {
            get;
            private set;
        }

        public IData NewData
        {
            get;
            private set;
        }

        public DataChangedEventArgs(IData oldData, IData newData)
        {
            this.OldData = oldData;
            this.NewData = newData;
        }
    }
}
