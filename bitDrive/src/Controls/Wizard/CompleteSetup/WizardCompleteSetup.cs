/*
 * Builds the ordered list of pages for the complete-setup wizard from the device configuration and
 * the kind of connection. The constructor first selects a language pack and resets the
 * configuration with SetDefault. It checks feature 2 for an extra group page and reads feature 161
 * to decide whether a shortened post-install sequence applies. It then creates page objects, each
 * given the shared wizard, the language pack and the parts of the configuration it edits, and
 * publishes them through Pages. Only offline, serial, network and USB connections yield pages, and
 * only USB without post-install gets the input sensitivity, delay and de-equalization pages.
 */
using Controls.Wizard;
using Controls.Wizard.CompleteSetup;
using DeviceData;
using Culture;
using System.Collections.ObjectModel;
using System.Linq;

namespace Controls.Wizard.CompleteSetup
{
    public class WizardCompleteSetup : WizardSetupBase
    {
        #region Fields 

        public const int PAGE_START_INDEX                       = 0;
        public const int PAGE_SOURCE_INDEX                      = 1;
        public const int PAGE_INPUT_CONFIGURATION_INDEX         = 2;
        public const int PAGE_INPUT_SENSITIVITY_INDEX           = 3;
        public const int PAGE_INPUT_MASTERDELAY_INDEX           = 4;
        public const int PAGE_INPUT_DEEQ_INDEX                  = 5;
        public const int PAGE_OUTPUT_CONFIGURATION_INDEX        = 6;
        public const int PAGE_OUTPUT_PROCESSING_INDEX           = 7;
        public const int PAGE_OUTPUT_DISTANCE_INDEX             = 8;
        public const int PAGE_FINISH_INDEX                      = 9;

        /// <summary>
        /// All packs this wizard offers, filled by LoadLanguagePack; the one at index 0 doubles as
        /// the fallback.
        /// </summary>
        public Culture.ILanguagePack[] LanguagesPacks;
        /// <summary>
        /// The pack chosen for languageCode and handed to every page created in the constructor.
        /// </summary>
        private Culture.ILanguagePack _languagePack = null;

        #endregion

        #region Constructor

        public WizardCompleteSetup(IWizard wizard, Link.LinkProtocol linkProtocol, DeviceConfiguration deviceConfiguration, AudioDeviceConfiguration audioDeviceConfiguration, string languageCode, bool isUnitOfMeaseureInInch) : base(wizard, linkProtocol, deviceConfiguration, audioDeviceConfiguration)
        {
            // Loaded first because every page initializer below reads _languagePack; run any
            // later, each page would receive null.
            this.LoadLanguagePack(languageCode);

            // Called before any page is created, so every page is handed the configuration's
            // collections as they stand after SetDefault.
            deviceConfiguration.SetDefault();

            // Feature key 2 in Features adds the volatile-default page just before Finish in every
            // branch; a null Features collection counts as absent.
            bool hasGroup = false;
            if (deviceConfiguration.Features != null)
            {
                if (deviceConfiguration.Features.Any(o => o.Key == 2))
                {
                    hasGroup = true;
                }
            }

            ObservableCollection<IWizardPage> pages = new ObservableCollection<IWizardPage>();

            // With no link protocol nothing below runs and Pages is not assigned here, keeping
            // whatever value it already holds.
            if (linkProtocol != null)
            {
                { // Check postinstall enabled
                    // Post-install mode needs feature 161 in Features, a successful read
                    // (GetFeatureData returns 0), at least 2 bytes and a non-zero second byte. For
                    // example, a buffer starting 0x03 0x01 enables it and 0x03 0x00 does not; any
                    // failed step keeps the full sequence.
                    bool isPostInstallEnabled = false;
                    if (deviceConfiguration.Features != null)
                    {
                        if (deviceConfiguration.Features.Any(o => o.Key == 161))
                        {
                            if (linkProtocol.GetFeatureData(161,
                                                            out ushort bufferLength,
                                                            out byte[] buffer) == 0)
                            {
                                if ((bufferLength >= 2) && (buffer[1] != 0x00))
                                {
                                    isPostInstallEnabled = true;
                                }
                            }
                        }
                    }
                    
                    // Offline, serial and network links share one page sequence. A connection of
                    // any other type except USB matches neither branch and leaves the list empty,
                    // so Pages becomes an empty collection.
                    if (linkProtocol.Connection is Link.OfflineDeviceLink ||
                        linkProtocol.Connection is Link.SerialDeviceLink ||
                        linkProtocol.Connection is Link.NetworkDeviceLink)
                    {
                        // Post-install sequence: Start, OutputConfiguration, OutputDistance, the
                        // optional VolatileDefault and Finish, i.e. 4 or 5 pages; source and input
                        // pages are skipped.
                        if (isPostInstallEnabled == true)
                        {
                            pages.Add(new CompleteSetup_P01_Start
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                LinkProtocol = linkProtocol,
                                DeviceConfiguration = deviceConfiguration
                            });

                            // The output configuration page works on the device, outputs, sources,
                            // mixers, crossovers, memories and groups of the configuration.
                            pages.Add(new CompleteSetup_P06_OutputConfiguration
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Device = deviceConfiguration.Device,
                                Outputs = deviceConfiguration.OutputChannels,
                                Sources = deviceConfiguration.Sources,
                                Mixers = deviceConfiguration.Mixers,
                                Crossovers = deviceConfiguration.Crossovers,
                                Memories = deviceConfiguration.Memories,
                                Groups = deviceConfiguration.Groups
                            });

                            // The distance page is the only one given the inch flag. It also takes
                            // CurrentMemory and SamplingFrequency as read from Device at the
                            // moment the page is built.
                            pages.Add(new CompleteSetup_P08_OutputDistance
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Outputs = deviceConfiguration.OutputChannels,
                                Delays = deviceConfiguration.Delays,
                                Memories = deviceConfiguration.Memories,
                                CurrentMemory = deviceConfiguration.Device.CurrentMemory,
                                Groups = deviceConfiguration.Groups,
                                IsUnitOfMeasureInInch = isUnitOfMeaseureInInch,
                                SamplingFrequency = deviceConfiguration.Device.SamplingFrequency,
                            });

                            if (hasGroup == true)
                            {
                                // The volatile-default page is the only one that receives
                                // Features, Zones and UserTuning.
                                pages.Add(new CompleteSetup_P09_VolatileDefault
                                {
                                    Wizard = wizard,
                                    LanguagePack = this._languagePack,
                                    Features = deviceConfiguration.Features,
                                    Device = deviceConfiguration.Device,
                                    Sources = deviceConfiguration.Sources,
                                    Memories = deviceConfiguration.Memories,
                                    Groups = deviceConfiguration.Groups,
                                    Zones = deviceConfiguration.Zones,
                                    UserTuning = deviceConfiguration.UserTuning,
                                });
                            }

                            // Finish is always the last page and needs only the wizard and the
                            // language pack.
                            pages.Add(new CompleteSetup_P99_Finish
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack
                            });
                        }
                        else
                        {
                            // Full sequence for offline, serial and network links: Start, Source,
                            // InputConfiguration, OutputConfiguration, OutputDistance, the
                            // optional VolatileDefault and Finish, 6 or 7 pages.
                            pages.Add(new CompleteSetup_P01_Start
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                LinkProtocol = linkProtocol,
                                DeviceConfiguration = deviceConfiguration
                            });

                            // The source page receives the whole DeviceConfiguration, while the
                            // later pages take single collections from it.
                            pages.Add(new CompleteSetup_P02_Source
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                DeviceConfiguration = deviceConfiguration
                            });

                            // The input configuration page sees only Sources.
                            pages.Add(new CompleteSetup_P03_InputConfiguration
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Sources = deviceConfiguration.Sources
                            });

                            pages.Add(new CompleteSetup_P06_OutputConfiguration
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Device = deviceConfiguration.Device,
                                Outputs = deviceConfiguration.OutputChannels,
                                Sources = deviceConfiguration.Sources,
                                Mixers = deviceConfiguration.Mixers,
                                Crossovers = deviceConfiguration.Crossovers,
                                Memories = deviceConfiguration.Memories,
                                Groups = deviceConfiguration.Groups
                            });

                            pages.Add(new CompleteSetup_P08_OutputDistance
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Outputs = deviceConfiguration.OutputChannels,
                                Delays = deviceConfiguration.Delays,
                                Memories = deviceConfiguration.Memories,
                                CurrentMemory = deviceConfiguration.Device.CurrentMemory,
                                Groups = deviceConfiguration.Groups,
                                IsUnitOfMeasureInInch = isUnitOfMeaseureInInch,
                                SamplingFrequency = deviceConfiguration.Device.SamplingFrequency,
                            });

                            if (hasGroup == true)
                            {
                                pages.Add(new CompleteSetup_P09_VolatileDefault
                                {
                                    Wizard = wizard,
                                    LanguagePack = this._languagePack,
                                    Features = deviceConfiguration.Features,
                                    Device = deviceConfiguration.Device,
                                    Sources = deviceConfiguration.Sources,
                                    Memories = deviceConfiguration.Memories,
                                    Groups = deviceConfiguration.Groups,
                                    Zones = deviceConfiguration.Zones,
                                    UserTuning = deviceConfiguration.UserTuning,
                                });
                            }

                            pages.Add(new CompleteSetup_P99_Finish
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack
                            });
                        }
                    }
                    else if (linkProtocol.Connection is Link.UsbDeviceLink)
                    {
                        // USB with post-install enabled builds the same 4 or 5 pages as the other
                        // links do.
                        if (isPostInstallEnabled == true)
                        {
                            pages.Add(new CompleteSetup_P01_Start
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                LinkProtocol = linkProtocol,
                                DeviceConfiguration = deviceConfiguration
                            });

                            pages.Add(new CompleteSetup_P06_OutputConfiguration
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Device = deviceConfiguration.Device,
                                Outputs = deviceConfiguration.OutputChannels,
                                Sources = deviceConfiguration.Sources,
                                Mixers = deviceConfiguration.Mixers,
                                Crossovers = deviceConfiguration.Crossovers,
                                Memories = deviceConfiguration.Memories,
                                Groups = deviceConfiguration.Groups
                            });

                            pages.Add(new CompleteSetup_P08_OutputDistance
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Outputs = deviceConfiguration.OutputChannels,
                                Delays = deviceConfiguration.Delays,
                                Memories = deviceConfiguration.Memories,
                                CurrentMemory = deviceConfiguration.Device.CurrentMemory,
                                Groups = deviceConfiguration.Groups,
                                IsUnitOfMeasureInInch = isUnitOfMeaseureInInch,
                                SamplingFrequency = deviceConfiguration.Device.SamplingFrequency,
                            });

                            if (hasGroup == true)
                            {
                                pages.Add(new CompleteSetup_P09_VolatileDefault
                                {
                                    Wizard = wizard,
                                    LanguagePack = this._languagePack,
                                    Features = deviceConfiguration.Features,
                                    Device = deviceConfiguration.Device,
                                    Sources = deviceConfiguration.Sources,
                                    Memories = deviceConfiguration.Memories,
                                    Groups = deviceConfiguration.Groups,
                                    Zones = deviceConfiguration.Zones,
                                    UserTuning = deviceConfiguration.UserTuning,
                                });
                            }

                            pages.Add(new CompleteSetup_P99_Finish
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack
                            });
                        }
                        else
                        {
                            // Full USB sequence: the non-USB full sequence plus InputSensitivity,
                            // MasterDelay_PolarityCheck and InputDeEq, placed after
                            // InputConfiguration, for 9 or 10 pages in all.
                            pages.Add(new CompleteSetup_P01_Start
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                LinkProtocol = linkProtocol,
                                DeviceConfiguration = deviceConfiguration
                            });

                            pages.Add(new CompleteSetup_P02_Source
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                DeviceConfiguration = deviceConfiguration
                            });

                            pages.Add(new CompleteSetup_P03_InputConfiguration
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Sources = deviceConfiguration.Sources
                            });

                            // From here on the input pages also get linkProtocol. The delay and
                            // de-equalization pages additionally get audioDeviceConfiguration and
                            // the sampling frequency, which no page on the other connection types
                            // receives.
                            pages.Add(new CompleteSetup_P04_InputSensitivity
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Sources = deviceConfiguration.Sources,
                                LinkProtocol = linkProtocol
                            });

                            pages.Add(new CompleteSetup_P05_MasterDelay_PolarityCheck
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Sources = deviceConfiguration.Sources,
                                InputDelays = deviceConfiguration.InputDelays,
                                SamplingFrequency = deviceConfiguration.Device.SamplingFrequency,
                                AudioDeviceConfiguration = audioDeviceConfiguration,
                                LinkProtocol = linkProtocol,
                            });

                            pages.Add(new CompleteSetup_P05_InputDeEq
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Sources = deviceConfiguration.Sources,
                                InputEqualizers = deviceConfiguration.InputEqualizers,
                                SamplingFrequency = deviceConfiguration.Device.SamplingFrequency,
                                AudioDeviceConfiguration = audioDeviceConfiguration,
                                LinkProtocol = linkProtocol,
                            });

                            pages.Add(new CompleteSetup_P06_OutputConfiguration
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Device = deviceConfiguration.Device,
                                Outputs = deviceConfiguration.OutputChannels,
                                Sources = deviceConfiguration.Sources,
                                Mixers = deviceConfiguration.Mixers,
                                Crossovers = deviceConfiguration.Crossovers,
                                Memories = deviceConfiguration.Memories,
                                Groups = deviceConfiguration.Groups
                            });

                            pages.Add(new CompleteSetup_P08_OutputDistance
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack,
                                Outputs = deviceConfiguration.OutputChannels,
                                Delays = deviceConfiguration.Delays,
                                Memories = deviceConfiguration.Memories,
                                CurrentMemory = deviceConfiguration.Device.CurrentMemory,
                                Groups = deviceConfiguration.Groups,
                                IsUnitOfMeasureInInch = isUnitOfMeaseureInInch,
                                SamplingFrequency = deviceConfiguration.Device.SamplingFrequency,
                            });

                            if (hasGroup == true)
                            {
                                pages.Add(new CompleteSetup_P09_VolatileDefault
                                {
                                    Wizard = wizard,
                                    LanguagePack = this._languagePack,
                                    Features = deviceConfiguration.Features,
                                    Device = deviceConfiguration.Device,
                                    Sources = deviceConfiguration.Sources,
                                    Memories = deviceConfiguration.Memories,
                                    Groups = deviceConfiguration.Groups,
                                    Zones = deviceConfiguration.Zones,
                                    UserTuning = deviceConfiguration.UserTuning,
                                });
                            }

                            pages.Add(new CompleteSetup_P99_Finish
                            {
                                Wizard = wizard,
                                LanguagePack = this._languagePack
                            });
                        }
                    }
                }

                // The collection constructor copies the page references into a new
                // ObservableCollection, so clearing the local list afterwards does not empty
                // Pages.
                this.Pages = new ObservableCollection<IWizardPage>(pages);
                pages.Clear();
                pages = null;
            }
        }

        /// <summary>
        /// Picks the pack whose LanguageCode equals languageCode under the exact, case-sensitive
        /// comparison of string ==. With no match, including a null code, the first pack,
        /// CompleteSetup_ChineseLanguage, is used.
        /// </summary>
        private void LoadLanguagePack(string languageCode)
        {
            // The order matters for the fallback only: the pack at index 0 is used when no code
            // matches.
            this.LanguagesPacks = new ILanguagePack[]{
                                    new CompleteSetup_ChineseLanguage(),
                                    new CompleteSetup_GermanLanguage(),
                                    new CompleteSetup_EnglishLanguage(),
                                    new CompleteSetup_ItalianLanguage(),
                                    new CompleteSetup_SpanishLanguage(),
                                };

            foreach (ILanguagePack lp in this.LanguagesPacks)
            {
                if (lp.LanguageCode == languageCode)
                {
                    this._languagePack = lp;
                    return;
                }
            }

            // Reached only when the loop found no match.
            this._languagePack = this.LanguagesPacks[0];
        }

        #endregion
    }
}
