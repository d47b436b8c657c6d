/*
 * Checks that configuration files written with DeviceConfiguration.SaveToFile load back through
 * LoadFromFile, using the model file that OfflineDevice points to. It also checks that a damaged
 * file is refused and that the data validator warns about an input routed nowhere. Each file test
 * writes to a temporary file and deletes it in finally, even when an assertion fails.
 */
using System.IO;
using System.Linq;
using DataInterfaces;
using DeviceData;
using Xunit;

namespace Tests
{
    [Collection(OfflineDevice.Collection)]
    public class ConfigurationFileTests
    {
        [Fact]
        public void SavedConfigurationLoadsBackWithItsValues()
        {
            DeviceConfiguration configuration;
            Assert.True(DeviceConfiguration.LoadFromFile(out configuration, OfflineDevice.ModelPath));
            // Three edits go into different parts of the configuration and are each read back
            // below. The untouched output tags and mixer sends are compared as well.
            configuration.Sources[1].Tag = "Optical in";
            configuration.Crossovers[1, 2].HighPassFrequency = 80;
            configuration.Equalizers[0, 3].Sections[4].Gain = -4.5f;
            string path = Path.GetTempFileName();
            try
            {
                Assert.True(DeviceConfiguration.SaveToFile(configuration, path));

                DeviceConfiguration loaded;
                // Another program may hold the file open for reading.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    Assert.True(DeviceConfiguration.LoadFromFile(out loaded, path));
                // Loading succeeded while the file was open with FileShare.Read, so LoadFromFile
                // needs only shared read access. The edited values come back exactly, including
                // the fractional gain.
                Assert.Equal("Optical in", loaded.Sources[1].Tag);
                Assert.Equal(80, loaded.Crossovers[1, 2].HighPassFrequency);
                Assert.Equal(-4.5f, loaded.Equalizers[0, 3].Sections[4].Gain);
                Assert.Equal(configuration.OutputChannels.Select(o => o.Tag), loaded.OutputChannels.Select(o => o.Tag));
                Assert.Equal(configuration.Mixers[0, 1].Sends, loaded.Mixers[0, 1].Sends);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void DamagedFileIsRefused()
        {
            string path = Path.GetTempFileName();
            try
            {
                byte[] data = File.ReadAllBytes(OfflineDevice.ModelPath);
                // Flipping the lowest bit of the middle byte is enough to make LoadFromFile return
                // false and leave loaded null.
                data[data.Length / 2] ^= 0x01;
                File.WriteAllBytes(path, data);

                DeviceConfiguration loaded;
                Assert.False(DeviceConfiguration.LoadFromFile(out loaded, path));
                Assert.Null(loaded);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ValidatorWarnsOfAnInputThatReachesNoOutput()
        {
            DeviceConfiguration configuration;
            Assert.True(DeviceConfiguration.LoadFromFile(out configuration, OfflineDevice.ModelPath));
            configuration.DataValidator(new Culture.EnglishLanguage());
            // The unedited model gives no warning, so the warning checked below comes only from
            // the mixer change.
            Assert.DoesNotContain(configuration.DataValidationResults, r => r.Type == DataValidationResult.DataValidationResultType.WARNING);

            // the first input of the first source goes to output 1 only
            configuration.Mixers[0, 0].Sends[0] = 0;
            // The validator must run again for DataValidationResults to reflect the zeroed send.
            configuration.DataValidator(new Culture.EnglishLanguage());

            Assert.Contains(configuration.DataValidationResults, r => r.Type == DataValidationResult.DataValidationResultType.WARNING);
        }
    }
}
