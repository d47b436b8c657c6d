/*
 * Shows one InputDelayCluster for each enabled input channel, bound to the CInputDelay whose
 * InputChannelRef equals that channel's Key, or to null when none matches. A restore button sets
 * every matching delay to 0 after a Yes/No confirmation. Changes to InputChannels or InputDelays
 * rebuild every cluster through DrawControl. Changes to the language pack, sampling frequency or
 * delay command are pushed into the existing clusters without a rebuild. Cluster DataChanged
 * events are raised again with this panel as the sender.
 */
using Culture;
using DataInterfaces;
using DataModels;
using Help;
using Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Controls
{
    public class InputDelaysPanel : System.Windows.Controls.Control, ILanguage, IDestroyer, INotifyDataChanged
    {
        /// <summary>
        /// Defaults to an empty string until SetStrings runs with a language pack.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TitleProperty = System.Windows.DependencyProperty.Register("Title", typeof(string), typeof(InputDelaysPanel),
            new System.Windows.FrameworkPropertyMetadata(string.Empty));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty InputChannelsProperty = System.Windows.DependencyProperty.Register("InputChannels", typeof(CInputChannel[]),
            typeof(InputDelaysPanel), new System.Windows.FrameworkPropertyMetadata(OnInputChannelsChanged));

        public CInputChannel[] InputChannels
        {
            get { return (CInputChannel[])GetValue(InputChannelsProperty); }
            set { SetValue(InputChannelsProperty, value); }
        }

        /// <summary>
        /// Any new value, including null, triggers DrawControl. Before the template is applied
        /// there is no content panel, so nothing is built yet.
        /// </summary>
        private static void OnInputChannelsChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (((System.Windows.DependencyObject)d) as InputDelaysPanel).DrawControl();
        }

        public static readonly System.Windows.DependencyProperty InputDelaysProperty = System.Windows.DependencyProperty.Register("InputDelays", typeof(List<CInputDelay>), typeof(InputDelaysPanel),
            new System.Windows.FrameworkPropertyMetadata(OnInputDelaysChanged));

        public List<CInputDelay> InputDelays
        {
            get { return (List<CInputDelay>)GetValue(InputDelaysProperty); }
            set { SetValue(InputDelaysProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when a different list instance is assigned. Adding to or editing the
        /// same list does not redraw; call Refresh for that.
        /// </summary>
        private static void OnInputDelaysChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (((System.Windows.DependencyObject)d) as InputDelaysPanel).DrawControl();
        }

        private byte samplingFrequency;
        /// <summary>
        /// The setter also pushes the value into every existing InputDelayCluster.
        /// </summary>
        public byte SamplingFrequency
        {
            get { return samplingFrequency; }
            set { samplingFrequency = value; SetSamplingFrequency(); }
        }

        private ILanguagePack languagePack;
        /// <summary>
        /// Setting the pack re-applies it to the existing clusters and refreshes the title and
        /// tooltips at once.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set
            {
                languagePack = value;

                SetLanguagePack(); SetStrings();
            }
        }

        private CommandRequest.RelayCommand<CommandRequest.CommandArgsInputDelayInSample> delayInSamplesCommand;
        /// <summary>
        /// The setter also hands the command to every existing cluster, so it can change after the
        /// clusters are built.
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsInputDelayInSample> DelayInSamplesCommand
        {
            get { return delayInSamplesCommand; }
            set { delayInSamplesCommand = value; SetCommands(); }
        }

        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// The value passed along with HelpClicked when the help button is pressed.
        /// </summary>
        public HelpId HelpId { get; set; }

        public event HelpRequestEventHandler HelpClicked;

        private System.Windows.Controls.WrapPanel PART_ContentPanel;
        private Button PART_RestoreButton;
        private Button PART_HelpButton;

        static InputDelaysPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputDelaysPanel), new FrameworkPropertyMetadata(typeof(InputDelaysPanel)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ContentPanel = GetTemplateChild("PART_ContentPanel") as System.Windows.Controls.WrapPanel;

            PART_RestoreButton = GetTemplateChild("PART_RestoreButton") as Button;
            if (PART_RestoreButton != null)
            {
                // Lets the tooltip show even while the restore button is disabled, which happens
                // when every channel is disabled.
                System.Windows.Controls.ToolTipService.SetShowOnDisabled(PART_RestoreButton, true);

                PART_RestoreButton.Click += OnRestoreButton_Click;
            }

            PART_HelpButton = GetTemplateChild("PART_HelpButton") as Button;
            if (PART_HelpButton != null)
            {
                System.Windows.Controls.ToolTipService.SetShowOnDisabled(PART_HelpButton, true);

                // Raises HelpClicked with the button as the sender and this panel's HelpId.
                PART_HelpButton.Click += delegate (object ls, RoutedEventArgs le) 
                { 
                    HelpClicked?.Invoke(ls, HelpId); 

                    return; 
                };
            }

            // Builds the clusters from any data that was assigned before the template existed.
            DrawControl();

            SetToolTips();
        }

        /// <summary>
        /// Rebuilds all clusters. Use it after changing the contents of InputChannels or
        /// InputDelays in place, which raises no property change.
        /// </summary>
        public void Refresh()
        {
            DrawControl();
        }

        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }

            Title = CultureManager.GetString(LanguagePack, "31.4");

            SetToolTips();
        }

        /// <summary>
        /// Only children of type InputCluster are updated here. Delay clusters also receive the
        /// pack when DrawControl creates them.
        /// </summary>
        private void SetLanguagePack()
        {
            if (PART_ContentPanel != null)
            {
                foreach (InputCluster inputCluster in PART_ContentPanel.Children.OfType<InputCluster>())
                {
                    inputCluster.LanguagePack = LanguagePack;
                }
            }
        }

        private void SetToolTips()
        {
            if (PART_RestoreButton != null)
            {
                PART_RestoreButton.ToolTip = CultureManager.GetString(LanguagePack, "100.37");
            }

            if (PART_HelpButton != null)
            {
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
            }
        }

        /// <summary>
        /// Clusters are rebuilt only when the content panel and InputDelays both exist. Language,
        /// strings and commands are re-applied at the end in every case.
        /// </summary>
        private void DrawControl()
        {
            if ((PART_ContentPanel != null) && (InputDelays != null))
            {
                PART_ContentPanel.Children.Clear();

                Destroyer();

                // Counts disabled channels so the restore button can be enabled only when at least
                // one channel is shown.
                int notUsed = 0;
                
                if (InputChannels != null)
                {
                    for (int i = 0; i < InputChannels.Length; i++)
                    {
                        if ((InputChannels[i].IsEnabled == CInputChannel.INPUTCHANNEL_DISABLED) ||
                        (InputChannels[i].IsEnabled == CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED))
                        {
                            notUsed++;

                            continue;
                        }

                        // Tag holds the index into InputChannels, disabled channels included.
                        // Channels [enabled, disabled, enabled] therefore get tags 0 and 2.
                        InputDelayCluster inputDelayCluster = new InputDelayCluster
                        {
                            Tag = i,
                            InputDelay = InputDelays.Find(x => x.InputChannelRef.Equals(InputChannels[i].Key)),
                            InputChannel = InputChannels[i],
                            DelayInSamplesCommand = DelayInSamplesCommand,
                            SamplingFrequency = SamplingFrequency,
                            Margin = new Thickness(4, 4, 4, 4),
                            Padding = new Thickness(2, 0, 2, 0),
                            FontFamily = FontFamily,
                            FontSize = FontSize,
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                            Style = (Style)TryFindResource("Qualenia.InputDelayClusterStyle"),
                            LanguagePack = LanguagePack
                        };

                        // Builds the cluster's template now, so its parts exist before
                        // InputChannel is assigned a second time below.
                        inputDelayCluster.ApplyTemplate();

                        inputDelayCluster.InputChannel = InputChannels[i];

                        // Re-raises each cluster's change with this panel as the sender and the
                        // cluster's own event arguments.
                        inputDelayCluster.DataChanged += delegate (object ls, DataChangedEventArgs le)
                        {
                            DataChanged?.Invoke(this, le);
                        };

                        PART_ContentPanel.Children.Add(inputDelayCluster);
                    }

                    // For example, three channels with one disabled gives 1 < 3, so the button is
                    // enabled. An empty array gives 0 < 0, which is false, so the button is
                    // disabled.
                    if (notUsed < InputChannels.Length)
                    {
                        PART_RestoreButton.IsEnabled = true;
                    }
                    else
                    {
                        PART_RestoreButton.IsEnabled = false;
                    }
                }
            }

            SetLanguagePack();

            SetStrings();

            SetCommands();
        }

        private void SetCommands()
        {
            if (PART_ContentPanel == null)
            {
                return;
            }

            foreach (InputDelayCluster inputDelayCluster in PART_ContentPanel.Children.OfType<InputDelayCluster>())
            {
                inputDelayCluster.DelayInSamplesCommand = DelayInSamplesCommand;
            }
        }

        private void SetSamplingFrequency()
        {
            if (PART_ContentPanel == null)
            {
                return;
            }

            foreach (InputDelayCluster inputDelayCluster in PART_ContentPanel.Children.OfType<InputDelayCluster>())
            {
                inputDelayCluster.SamplingFrequency = SamplingFrequency;
            }
        }

        /// <summary>
        /// Restore loops over all channels, disabled ones included, and skips only channels without
        /// a matching delay. Each matched CInputDelay is set to 0 in the shared list even when no
        /// command is set.
        /// </summary>
        private void OnRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (DialogMessageBox.Show(
                    CultureManager.GetString(LanguagePack, "8.0.1.4"),
                    CultureManager.GetString(LanguagePack, "8.0.1"),
                    CultureManager.GetButtonsString(LanguagePack),
                    DialogBase.DialogBaseVisibleButtons.YesNo,
                    DialogBase.DialogBaseButtonsPosition.Center,
                    Window.GetWindow(this)
                    ) == DialogBase.DialogBaseResult.Yes)
            {
                for (int i=0; i<InputChannels.Length; i++)
                {
                    CInputDelay[] InputDelayToBeRestored = null;
                    InputDelayToBeRestored = new CInputDelay[1];
                    InputDelayToBeRestored[0] = InputDelays.Find(x => x.InputChannelRef.Equals(InputChannels[i].Key));
                    if (InputDelayToBeRestored[0] == null)
                    {
                        continue;
                    }
                    InputDelayToBeRestored[0].DelayInSamples = 0;

                    if (DelayInSamplesCommand != null)
                    {
                        CommandRequest.CommandArgsInputDelayInSample commandArgsInputDelayInSample = new CommandRequest.CommandArgsInputDelayInSample
                        {
                            SourceRef = InputDelayToBeRestored[0].SourceRef,
                            InputChannelRef = InputDelayToBeRestored[0].InputChannelRef,
                            InputDelayInSamples = InputDelayToBeRestored[0].DelayInSamples
                        };

                        // CanExecute is asked with null rather than with the arguments about to be
                        // sent.
                        if (DelayInSamplesCommand.CanExecute(null))
                        {
                            DelayInSamplesCommand.Execute(commandArgsInputDelayInSample);
                        }
                    }
                }

                // Rebuilds the clusters so they show the zeroed delays.
                DrawControl();
            }
        }

        /// <summary>
        /// Gives the panel's current DelayInSamplesCommand to every InputDelayCluster child. It
        /// returns at once when the template has no content panel.
        /// </summary>
        public void Destroyer()
        {
            if (PART_ContentPanel == null)
            {
                return;
            }

            List<InputDelayCluster> listInputDelays = PART_ContentPanel.Children.OfType<InputDelayCluster>().ToList();
            if (listInputDelays != null)
            {
                foreach (InputDelayCluster inputDelayCluster in listInputDelays)
                {
                    inputDelayCluster.DelayInSamplesCommand = DelayInSamplesCommand;
                }
            }
        }
    }
}
