/*
 * Groups a monitor's test points, channels and probes as three interface-typed arrays. The
 * constructor copies each argument into a new array of the same length, so later changes to the
 * caller's arrays do not reach this object. The elements themselves are still the same objects,
 * and a null argument stays null rather than becoming an empty array.
 */
namespace DataModels
{
    public class CAudioDeviceMonitor : DataInterfaces.IAudioDeviceMonitor
    {
        public DataInterfaces.IAudioDeviceMonitorTestPoint[] TestPoints { get; private set; }
        public DataInterfaces.IAudioDeviceMonitorChannel[] MonitorChannels { get; private set; }
        public DataInterfaces.IAudioDeviceMonitorProbe[] Probes { get; private set; }

		/// <summary>
		/// Passing the current arrays back through the constructor gives the copy new arrays that
		/// hold the same test point, channel and probe objects, not clones of them.
		/// </summary>
		public DataInterfaces.IData Clone()
		{
			return new CAudioDeviceMonitor( this.TestPoints, this.MonitorChannels, this.Probes );
		}

		public CAudioDeviceMonitor( DataInterfaces.IAudioDeviceMonitorTestPoint[] testPoints, DataInterfaces.IAudioDeviceMonitorChannel[] monitorChannels, DataInterfaces.IAudioDeviceMonitorProbe[] probes)
		{
			if ( testPoints == null )
			{
				this.TestPoints = null;
			}
			else
			{
				this.TestPoints = new DataInterfaces.IAudioDeviceMonitorTestPoint[ testPoints.Length ];
				for ( int i = 0; i < testPoints.Length; i++ )
				{
					this.TestPoints[i] = testPoints[i];
				}
			}

			if ( monitorChannels == null )
			{
				this.MonitorChannels = null;
			}
			else
			{
				this.MonitorChannels = new DataInterfaces.IAudioDeviceMonitorChannel[ monitorChannels.Length ];
				for ( int i = 0; i < monitorChannels.Length; i++ )
				{
					this.MonitorChannels[i] = monitorChannels[i];
				}
			}

			if ( probes == null )
			{
				this.Probes = null;
			}
			else
			{
				this.Probes = new DataInterfaces.IAudioDeviceMonitorProbe[ probes.Length ];
				for ( int i = 0; i < probes.Length; i++ )
				{
					this.Probes[i] = probes[i];
				}
			}
		}
    }
}
