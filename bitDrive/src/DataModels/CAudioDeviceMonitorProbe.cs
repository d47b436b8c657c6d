/*
 * Pairs a monitor channel reference with an array of send levels. The constructor copies the sends
 * into a new array, keeping null as null, so a Clone has its own array.
 */
using System;

namespace DataModels
{
    public class CAudioDeviceMonitorProbe : DataInterfaces.IAudioDeviceMonitorProbe
    {
        /// <summary>
        /// Both setters are public, so assigning Sends later stores the given array as is, without
        /// the copy the constructor makes.
        /// </summary>
        public byte MonitorChannelRef { get; set; }
        public float[] Sends { get; set; }

		public DataInterfaces.IData Clone()
		{
			return new CAudioDeviceMonitorProbe( this.MonitorChannelRef, this.Sends );
		}

		public CAudioDeviceMonitorProbe(byte monitorChannelRef, float[] sends)
		{
			this.MonitorChannelRef = monitorChannelRef;

			if ( sends == null )
			{
				this.Sends = null;
			}
			else
			{
				this.Sends = new Single[ sends.Length ];
				for ( int i = 0; i < sends.Length; i++ )
				{
					this.Sends[i] = sends[i];
				}
			}
		}
    }
}
