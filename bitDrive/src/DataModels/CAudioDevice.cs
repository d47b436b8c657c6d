/*
 * Holds an audio device's identifier, sampling frequency, sample size and its recording and
 * playing channel counts. The constructor sets these once and nothing outside can change them.
 * Clone builds a new instance from the same five values, so the copy shares nothing mutable with
 * the original.
 */
using DataInterfaces;

namespace DataModels
{    
    public class CAudioDevice : IAudioDevice
    {       
        public string AudioDeviceId { get; private set; }
        public uint SamplingFrequency { get; private set; }
        public byte SampleSize { get; private set; }
        public byte RecordingChannelsCount { get; private set; }
        public byte PlayingChannelsCount { get; private set; }

		public IData Clone()
		{
			return new CAudioDevice( this.AudioDeviceId, this.SamplingFrequency, this.SampleSize, this.RecordingChannelsCount, this.PlayingChannelsCount );
		}

		public CAudioDevice( string audioDeviceId, uint samplingFrequency, byte sampleSize, byte recordingChannelsCount, byte playingChannelsCount )
		{
			this.AudioDeviceId = audioDeviceId;
			this.SamplingFrequency = samplingFrequency;
			this.SampleSize = sampleSize;
			this.RecordingChannelsCount = recordingChannelsCount;
			this.PlayingChannelsCount = playingChannelsCount;
		}
    }
}
