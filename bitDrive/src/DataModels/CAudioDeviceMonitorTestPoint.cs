/*
 * Identifies a test point by a container reference and a test point reference, both bytes fixed at
 * construction; Clone copies the two values into a new instance.
 */
namespace DataModels
{
    public class CAudioDeviceMonitorTestPoint : DataInterfaces.IAudioDeviceMonitorTestPoint
    {
        public byte ContainerRef { get; private set; }
        public byte TestPointRef { get; private set; }

		public DataInterfaces.IData Clone()
		{
			return new CAudioDeviceMonitorTestPoint( this.ContainerRef, this.TestPointRef );
		}

		public CAudioDeviceMonitorTestPoint( byte containerRef, byte testPointRef )
		{
			this.ContainerRef = containerRef;
			this.TestPointRef = testPointRef;
		}
    }
}
