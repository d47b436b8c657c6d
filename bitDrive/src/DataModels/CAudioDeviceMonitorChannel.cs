/*
 * Wraps a single monitor channel reference byte that is fixed at construction; Clone returns a new
 * instance carrying the same byte.
 */
namespace DataModels
{
	public class CAudioDeviceMonitorChannel : DataInterfaces.IAudioDeviceMonitorChannel
	{
        public byte MonitorChannelRef { get; private set; }

		public DataInterfaces.IData Clone()
		{
			return new CAudioDeviceMonitorChannel( this.MonitorChannelRef );
		}

		public CAudioDeviceMonitorChannel( byte monitorChannelRef )
		{
			this.MonitorChannelRef = monitorChannelRef;
		}
	}
}
