/*
 * Holds what every wizard setup shares: the hosting wizard, the link protocol, the device and
 * audio configurations, and the page list that WizardControl navigates. The constructor is
 * protected and leaves Pages unset, so a derived setup must create and fill it.
 */
#region - Namespaces -
using Culture;
using DeviceData;
using Link;
using System.Collections.ObjectModel;
#endregion

namespace Controls.Wizard
{
    /// <summary>
    /// Base class of wizard setups.
    /// </summary>
    public class WizardSetupBase
    {
        #region - Properties -
        public IWizard Wizard { get; private set; }
        public LinkProtocol LinkProtocol { get; private set; }
        public DeviceConfiguration DeviceConfiguration { get; private set; }
        public AudioDeviceConfiguration AudioDeviceConfiguration { get; private set; }
        public ObservableCollection<IWizardPage> Pages { get; protected set; }

        #endregion

        #region - Constructor / destructor -

        protected WizardSetupBase(IWizard wizard, LinkProtocol linkProtocol, DeviceConfiguration deviceConfiguration, AudioDeviceConfiguration audioDeviceConfiguration)
        {
            this.Wizard = wizard;
            this.LinkProtocol = linkProtocol;
            // Builds a new DeviceConfiguration from the argument instead of keeping the caller's
            // object; the audio configuration is stored as passed.
            this.DeviceConfiguration = new DeviceConfiguration(deviceConfiguration);
            this.AudioDeviceConfiguration = audioDeviceConfiguration;
        }

        #endregion
    }
}
