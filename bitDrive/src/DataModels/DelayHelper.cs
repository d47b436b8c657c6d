/*
 * Computes per-channel delays in samples for one memory slot from the 2-D delay table, whose
 * entries sit at [currentMemory - 1, Key - 1] for 1-based memory numbers and channel keys. The
 * channel with the largest TimeOfFlight is the reference and gets zero delay. Every other channel
 * is delayed by its distance shortfall, converted with SoundSpeedHelper's Sec2Mm and Mm2Sec,
 * multiplied by the sampling frequency and rounded. The check methods compare these values with
 * each channel's MaximumDelayInSamples. The ray-based setters go the other way: GetRaysFromSamples
 * turns stored sample delays back into relative distances, one channel's distance is replaced, and
 * the delays are recomputed against the new largest distance.
 */
using DataInterfaces;
using DataModels;
using System;

namespace DataModels
{
    public static class DelayHelper
    {
        /// <summary>
        /// Writes delays into the table for the filtered channels only; entries for other channels
        /// are left as they were. Each written entry also has DelayCorrection reset to zero, and
        /// any delay above the channel's maximum is clamped to that maximum.
        /// </summary>
        public static void TimeFlight2Delays(CDelay[,] delays, COutputChannel[] outputChannelsFilteredList, byte currentMemory, float samplingFrequency)
        {
            double delay = 0;
            float delayInSamples = 0;
            // GetFarestOutptuChannel reads element 0 of the list, so an empty filtered list throws
            // IndexOutOfRangeException. A currentMemory of 0 gives row -1 and also throws.
            int farestOutptuChannel = GetFarestOutptuChannel(delays, outputChannelsFilteredList, currentMemory);
            double ditance2Farest = SoundSpeedHelper.Sec2Mm(delays[currentMemory - 1, farestOutptuChannel - 1].TimeOfFlight);
            delays[currentMemory - 1, farestOutptuChannel - 1].DelayInSamples = 0;
            delays[currentMemory - 1, farestOutptuChannel - 1].DelayCorrection = 0;
            for (int i = 0; i < outputChannelsFilteredList.Length; i++)
            {
                if (outputChannelsFilteredList[i].Key != farestOutptuChannel)
                {
                    delay = SoundSpeedHelper.Sec2Mm(delays[currentMemory - 1, outputChannelsFilteredList[i].Key - 1].TimeOfFlight);
                    // If the converted distance difference is 0.0005 s at 48000 Hz, this gives 24
                    // samples. Math.Round rounds halves to even, so 2.5 becomes 2.
                    delayInSamples = (float)Math.Round(SoundSpeedHelper.Mm2Sec(ditance2Farest - delay) * samplingFrequency);
                    // A delay the channel cannot hold is stored as the maximum instead of being
                    // rejected.
                    if(delayInSamples > outputChannelsFilteredList[i].MaximumDelayInSamples)
                    {
                        delays[currentMemory - 1, outputChannelsFilteredList[i].Key - 1].DelayInSamples = outputChannelsFilteredList[i].MaximumDelayInSamples;
                    }
                    else
                    {
                        delays[currentMemory - 1, outputChannelsFilteredList[i].Key - 1].DelayInSamples = delayInSamples;
                    }
                    delays[currentMemory - 1, outputChannelsFilteredList[i].Key - 1].DelayCorrection = 0;
                }
            }
        }

        /// <summary>
        /// Runs the same test as the loop in TimeFlight2Delays but changes nothing in the table.
        /// The flag array is parallel to the filtered list, and the reference channel's difference
        /// is zero.
        /// </summary>
        public static void AreDelaysAllowable(CDelay[,] delays, COutputChannel[] outputChannelsFilteredList, byte currentMemory,float samplingFrequency,out bool[] delaysAllowable)
        {
            double delay = 0;
            delaysAllowable = new bool[outputChannelsFilteredList.Length];            
            int farestOutptuChannel = GetFarestOutptuChannel(delays, outputChannelsFilteredList, currentMemory);
            double ditance2Farest = SoundSpeedHelper.Sec2Mm(delays[currentMemory - 1, farestOutptuChannel - 1].TimeOfFlight);
            for (int i = 0; i < outputChannelsFilteredList.Length; i++)
            {
                    delay = SoundSpeedHelper.Sec2Mm(delays[currentMemory - 1, outputChannelsFilteredList[i].Key - 1].TimeOfFlight);
                    if ((float)Math.Round(SoundSpeedHelper.Mm2Sec(ditance2Farest - delay) * samplingFrequency) > outputChannelsFilteredList[i].MaximumDelayInSamples)
                    {
                        delaysAllowable[i] = false;
                    }
                    else
                    {
                        delaysAllowable[i] = true;
                    }
            }
        }

        /// <summary>
        /// Checks a single channel against a reference distance that the caller supplies, in the
        /// units Sec2Mm returns, instead of searching for the farthest channel.
        /// </summary>
        public static bool CheckDelay(CDelay[,] delays, COutputChannel outputChannel, byte currentMemory, double distanceOfFarther, float samplingFrequency)
        {
            double distanceCurrent = SoundSpeedHelper.Sec2Mm(delays[currentMemory - 1, outputChannel.Key - 1].TimeOfFlight);
            if ((float)Math.Round(SoundSpeedHelper.Mm2Sec(distanceOfFarther - distanceCurrent) * samplingFrequency) > outputChannel.MaximumDelayInSamples)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops at the first channel whose required delay exceeds its maximum. Returns true only
        /// when every filtered channel fits.
        /// </summary>
        public static bool CheckRays(CDelay[,] delays, COutputChannel[] outputChannelsFilteredList, byte currentMemory, float samplingFrequency)
        {
            double delay = 0;
            int farestOutptuChannel = GetFarestOutptuChannel(delays, outputChannelsFilteredList, currentMemory);
            double distanceOfTheFarest = SoundSpeedHelper.Sec2Mm(delays[currentMemory - 1, farestOutptuChannel - 1].TimeOfFlight);
            for (int i = 0; i < outputChannelsFilteredList.Length; i++)
            {
                    delay = SoundSpeedHelper.Sec2Mm(delays[currentMemory - 1, outputChannelsFilteredList[i].Key - 1].TimeOfFlight);
                    if ((float)Math.Round(SoundSpeedHelper.Mm2Sec(distanceOfTheFarest - delay) * samplingFrequency) > outputChannelsFilteredList[i].MaximumDelayInSamples)
                    {
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Unlike the methods above, this works from the stored DelayInSamples rather than from
        /// TimeOfFlight. The reference is still picked by the largest TimeOfFlight, and both output
        /// arrays are parallel to the filtered list.
        /// </summary>
        public static void CheckRaysOneByOne(CDelay[,] delays, COutputChannel[] outputChannelsFilteredList, byte currentMemory, float samplingFrequency, out bool[] isRayAllowable, out float[] delayInSamples)
        {
            delayInSamples = new float[outputChannelsFilteredList.Length];
            isRayAllowable = new bool[outputChannelsFilteredList.Length];
            int farestOutptuChannel = GetFarestOutptuChannel(delays, outputChannelsFilteredList, currentMemory);
            float delayInSamplesRefCurrent;
            for (int i = 0; i < outputChannelsFilteredList.Length; i++)
            {
                // The reference's stored delay and this channel's stored delay are each converted
                // to distance with Samples2Mm, subtracted, and converted back to samples.
                delayInSamplesRefCurrent = (float)Math.Round(SoundSpeedHelper.Mm2Sec(SoundSpeedHelper.Samples2Mm(delays[currentMemory - 1, farestOutptuChannel - 1].DelayInSamples, samplingFrequency) -
                                                                                                   SoundSpeedHelper.Samples2Mm(delays[currentMemory - 1, outputChannelsFilteredList[i].Key - 1].DelayInSamples, samplingFrequency)) *
                                                                                                   samplingFrequency);
                if (delayInSamplesRefCurrent > outputChannelsFilteredList[i].MaximumDelayInSamples)
                {
                    delayInSamples[i] = outputChannelsFilteredList[i].MaximumDelayInSamples;
                    isRayAllowable[i] = false;
                }
                else
                {
                    delayInSamples[i] = delayInSamplesRefCurrent;
                    isRayAllowable[i] = true;
                }           
            }
        }

        /// <summary>
        /// Tests a candidate ray for one channel before it is applied. Each entry of
        /// outputChannelRefsFilteredList is a 1-based position in outputChannels, not a channel
        /// key.
        /// </summary>
        public static bool CheckRays(CDelay[,] delays, COutputChannel[] outputChannels, byte[] outputChannelRefsFilteredList, byte currentMemory,float newRay, byte outputChannelKey, float samplingFrequency)
        {
            float[] rays = new float[outputChannelRefsFilteredList.Length];
            GetRaysFromSamples(outputChannels, delays, currentMemory, samplingFrequency, out float[] currentRays);

            for(int i = 0; i < outputChannelRefsFilteredList.Length; i++)
            {
                // The channel is matched by Key, while the array is indexed by position.
                if(outputChannels[outputChannelRefsFilteredList[i] - 1].Key == outputChannelKey)
                {
                    rays[i] = newRay;
                }
                else
                {
                    // GetRaysFromSamples returns rays parallel to outputChannels, so the same
                    // 1-based position indexes both arrays.
                    rays[i] = currentRays[outputChannelRefsFilteredList[i] - 1];
                }
            }
            // This is an index into rays, not a key. The comparison is strict, so among equal rays
            // the first one stays the reference.
            int farestOutptuChannel = 0;
            for (int i = 0; i < rays.Length; i++)
            {
                if (rays[i] > rays[farestOutptuChannel])
                {
                    farestOutptuChannel = i;
                }
            }
            float currentDelayInSamples;
            for (int i = 0; i < (rays.Length); i++)
            {
                currentDelayInSamples = (float)Math.Round(SoundSpeedHelper.Mm2Sec(rays[farestOutptuChannel] - rays[i]) * samplingFrequency);
                IOutputChannel o = outputChannels[outputChannelRefsFilteredList[i] - 1];
                if (currentDelayInSamples > o.MaximumDelayInSamples)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the channel key, not the list index. The comparison is strict, so when times tie
        /// the earliest listed channel wins.
        /// </summary>
        public static int GetNearestOutptuChannel(CDelay[,] delays, COutputChannel[] outputChannelsFilteredList, byte currentMemory)
        {
            int nearestOutputChannel = outputChannelsFilteredList[0].Key;
            for (int i = 0; i < outputChannelsFilteredList.Length; i++)
            {
                if (delays[currentMemory - 1, outputChannelsFilteredList[i].Key - 1].TimeOfFlight < delays[currentMemory - 1, nearestOutputChannel - 1].TimeOfFlight)
                {
                    nearestOutputChannel = outputChannelsFilteredList[i].Key;
                }
            }
            return nearestOutputChannel;
        }
        /// <summary>
        /// Returns the channel key, not the list index. Ties keep the earliest listed channel, and
        /// an empty list throws.
        /// </summary>
        public static int GetFarestOutptuChannel(CDelay[,] delays, COutputChannel[] outputChannelsFilteredList, byte currentMemory)
        {
            int farestOutptuChannel = outputChannelsFilteredList[0].Key;
            for (int i = 0; i < outputChannelsFilteredList.Length; i++)
            {
                if (delays[currentMemory - 1, outputChannelsFilteredList[i].Key - 1].TimeOfFlight > delays[currentMemory - 1, farestOutptuChannel - 1].TimeOfFlight)
                {
                    farestOutptuChannel = outputChannelsFilteredList[i].Key;
                }
            }
            return farestOutptuChannel;
        }
        /// <summary>
        /// The distances array is parallel to the filtered list, and the value returned is the list
        /// entry at the largest distance.
        /// </summary>
        public static int GetFarestOutptuChannel(double[] distances, byte[] outputChannelFilteredList)
        {
            int farestOutptuChannel = outputChannelFilteredList[0];
            int farestIndex = 0;
            for (int i = 0; i < outputChannelFilteredList.Length; i++)
            {
                if (distances[i] > distances[farestIndex])
                {
                    farestIndex = i;
                    farestOutptuChannel = outputChannelFilteredList[i];
                }
            }
            return farestOutptuChannel;
        }
        /// <summary>
        /// The channel with the largest stored delay gets ray 0, and a channel with zero delay gets
        /// the largest ray, so rays are relative distances. The result is parallel to
        /// outputChannels.
        /// </summary>
        public static void GetRaysFromSamples(COutputChannel[] outputChannels, CDelay[,] delays, byte sourceIndex, float samplingFrequency, out float[] rays)
        {
            rays = new float[outputChannels.Length];
            double delta;
            float maxDelayInSamples = Single.MinValue;
            for (int i = 0; i < outputChannels.Length; i++)
            {
                int outputChannelKey = outputChannels[i].Key;
                if (delays[sourceIndex - 1, outputChannelKey - 1].DelayInSamples > maxDelayInSamples)
                {
                    maxDelayInSamples = delays[sourceIndex - 1, outputChannelKey - 1].DelayInSamples;
                }
            }
            for (int i = 0; i < outputChannels.Length; i++)
            {
                int outputChannelKey = outputChannels[i].Key;
                delta = maxDelayInSamples - delays[sourceIndex - 1, outputChannelKey - 1].DelayInSamples;
                // With a largest delay of 48 samples, a channel at 0 samples and 48000 Hz, delta /
                // samplingFrequency is 0.001 s. That value is passed to Sec2Mm and rounded to a
                // whole number.
                rays[i] = (float)Math.Round(SoundSpeedHelper.Sec2Mm(delta / samplingFrequency));
            }
        }
        /// <summary>
        /// On failure delayInSamples stays null and the table is untouched. On success the values
        /// are unclamped, because CheckRays has already confirmed that each one fits.
        /// </summary>
        public static bool GetDelaysInSamplesFromOutputChannels(CDelay[,] delays, COutputChannel[] outputChannelsFilteredList, byte currentMemory, float samplingFrequency, out float[] delayInSamples)
        {
            delayInSamples = null;
            if (!CheckRays(delays, outputChannelsFilteredList, currentMemory, samplingFrequency))
            {
                return false;
            }
            delayInSamples = new float[outputChannelsFilteredList.Length];
            int farestOutptuChannel = GetFarestOutptuChannel(delays, outputChannelsFilteredList, currentMemory);
            double aux = SoundSpeedHelper.Sec2Mm(delays[currentMemory - 1, farestOutptuChannel - 1].TimeOfFlight);
            double desiredRay = 0;
            for (int i = 0; i < outputChannelsFilteredList.Length; i++)
            {
                desiredRay = SoundSpeedHelper.Sec2Mm(delays[currentMemory - 1, outputChannelsFilteredList[i].Key - 1].TimeOfFlight);
                delayInSamples[i] = (float)Math.Round(SoundSpeedHelper.Mm2Sec(aux - desiredRay) * samplingFrequency);
            }
            return true;
        }
        /// <summary>
        /// Replaces the ray of the channel whose Key equals outputChannelIndex, then rewrites the
        /// delays of all channels in outputChannels. Nothing is written unless every channel fits
        /// within its headroom.
        /// </summary>
        public static bool SetDelaysFromOutputChannelRay(COutputChannel[] outputChannels, ref CDelay[,] delays, byte memoryIndex, byte outputChannelIndex, float ray, float samplingFrequency)
        {
            GetRaysFromSamples(outputChannels, delays, memoryIndex, samplingFrequency, out float[] rays);
            for (int i = 0; i < outputChannels.Length; i++)
            {
                // Only the first channel with a matching key is updated. If no key matches, the
                // rays stay as the stored delays imply.
                if (outputChannels[i].Key == outputChannelIndex)
                {
                    rays[i] = ray;
                    break;
                }
            }
            int maxDistanceOutputChannelIndex = 0;

            for (int i = 0; i < outputChannels.Length; i++)
            {
                int outputChannelKey = outputChannels[i].Key;
                if (rays[i] > rays[maxDistanceOutputChannelIndex])
                {
                    maxDistanceOutputChannelIndex = i;
                }
            }
            bool delaysOk = true;
            float minCorrection = Single.MaxValue;
            double deltaDelayInSamples;
            IOutputChannel currentOutputChannel;
            IDelay currentDelay;

            for (int i = 0; i < outputChannels.Length; i++)
            {
                deltaDelayInSamples = Math.Round(SoundSpeedHelper.Mm2Sec(rays[maxDistanceOutputChannelIndex] - rays[i]) * samplingFrequency);
                currentOutputChannel = outputChannels[i];
                currentDelay = delays[memoryIndex - 1, outputChannels[i].Key - 1];
                // The headroom is the maximum minus the channel's existing DelayCorrection, so a
                // correction reduces how much delay the channel can take.
                if (deltaDelayInSamples > currentOutputChannel.MaximumDelayInSamples - currentDelay.DelayCorrection)
                {
                    delaysOk = false;
                }
                if (minCorrection > currentOutputChannel.MaximumDelayInSamples - currentDelay.DelayCorrection)
                {
                    minCorrection = currentOutputChannel.MaximumDelayInSamples - currentDelay.DelayCorrection;
                }
            }
            // All channels are checked before anything is written, so a rejected ray leaves the
            // table as it was.
            if (!delaysOk)
            {
                return false;
            }

            // The channel with the largest ray gets 0 samples, and each other channel gets its
            // distance shortfall in samples.
            for (int i = 0; i < outputChannels.Length; i++)
            {
                int outputChannelKey = outputChannels[i].Key;
                double currentDelayInSamples = Math.Round(SoundSpeedHelper.Mm2Sec(rays[maxDistanceOutputChannelIndex] - rays[i]) * samplingFrequency);
                delays[memoryIndex - 1, outputChannelKey - 1].DelayInSamples = (float)currentDelayInSamples;
            }
            return true;
        }

        /// <summary>
        /// Behaves like SetDelaysFromOutputChannelRay, except that it always writes. When a channel
        /// would exceed its headroom, the reference ray is shrunk first.
        /// </summary>
        public static void SetDelaysFromOutputChannelRayWrap(COutputChannel[] outputChannels, ref CDelay[,] delays, byte memoryIndex, byte outputChannelIndex, float ray, float samplingFrequency)
        {
            GetRaysFromSamples(outputChannels, delays, memoryIndex, samplingFrequency, out float[] rays);
            for (int i = 0; i < outputChannels.Length; i++)
            {
                if (outputChannels[i].Key == outputChannelIndex)
                {
                    rays[i] = ray;
                    break;
                }
            }
            int maxDistanceOutputChannelIndex = 0;

            for (int i = 0; i < outputChannels.Length; i++)
            {
                int outputChannelKey = outputChannels[i].Key;
                if (rays[i] > rays[maxDistanceOutputChannelIndex])
                {
                    maxDistanceOutputChannelIndex = i;
                }
            }
            bool delaysOk = true;
            // This is the smallest headroom across all channels. With maxima of 100 and 80 and
            // corrections of 10 and 0, the headrooms are 90 and 80, so minCorrection is 80.
            float minCorrection = Single.MaxValue;
            double deltaDelayInSamples;
            IOutputChannel currentOutputChannel;
            IDelay currentDelay;

            for (int i = 0; i < outputChannels.Length; i++)
            {
                deltaDelayInSamples = Math.Round(SoundSpeedHelper.Mm2Sec(rays[maxDistanceOutputChannelIndex] - rays[i]) * samplingFrequency);
                currentOutputChannel = outputChannels[i];
                currentDelay = delays[memoryIndex - 1, outputChannels[i].Key - 1];
                if (deltaDelayInSamples > currentOutputChannel.MaximumDelayInSamples - currentDelay.DelayCorrection)
                {
                    delaysOk = false;
                }
                if (minCorrection > currentOutputChannel.MaximumDelayInSamples - currentDelay.DelayCorrection)
                {
                    minCorrection = currentOutputChannel.MaximumDelayInSamples - currentDelay.DelayCorrection;
                }
            }
            // The reference ray is set to the distance equivalent of minCorrection samples,
            // converted the same way as in GetRaysFromSamples.
            if (!delaysOk)
            {
                // Only the reference entry changes, so the largest ray is searched for again
                // in case another ray is now larger.
                rays[maxDistanceOutputChannelIndex] = (float)Math.Round(SoundSpeedHelper.Sec2Mm(minCorrection / samplingFrequency));
                for (int i = 0; i < outputChannels.Length; i++)
                {
                    if (rays[i] > rays[maxDistanceOutputChannelIndex])
                    {
                        maxDistanceOutputChannelIndex = i;
                    }
                }
            }

            // The delays are written whether or not the rays were adjusted above.
            for (int i = 0; i < outputChannels.Length; i++)
            {
                int outputChannelKey = outputChannels[i].Key;
                double currentDelayInSamples = Math.Round(SoundSpeedHelper.Mm2Sec(rays[maxDistanceOutputChannelIndex] - rays[i]) * samplingFrequency);
                delays[memoryIndex - 1, outputChannelKey - 1].DelayInSamples = (float)currentDelayInSamples;
            }
        }
    }
}
