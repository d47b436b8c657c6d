/*
 * Builds a row of InputCluster controls, one for each entry in the InputChannels array, inside the
 * template's PART_ContentPanel, and keeps them wired to this panel's language pack, command,
 * request and events. The row is rebuilt when the array property changes, when the template is
 * applied, or when Refresh is called, and every rebuild is followed by SetCommands because the new
 * clusters start without the command and request. A click on a cluster's modify button comes back
 * out as InputSettingsClicked with that cluster's channel, and a cluster's DataChanged is raised
 * again with this panel as sender. Before the template is applied, setters only store values,
 * because every method that touches children returns early while PART_ContentPanel is null.
 */
#region Imports

using System;
using System.Linq;
using DataInterfaces;
using DataModels;
using Help;
using Culture;
using System.Windows;
using System.Windows.Controls;
using CommandRequest;

#endregion

namespace Controls
{
    public class InputPanel : Control, ILanguage, INotifyDataChanged
    {
        /// <summary>
        /// Handlers receive this panel as sender, not the InputCluster that was clicked; the
        /// channel is carried in the event args.
        /// </summary>
        public delegate void InputSettingsClickedEventHandler(object sender, InputSettingsClickedEventArgs e);
        public event InputSettingsClickedEventHandler InputSettingsClicked;

        /// <summary>
        /// Has a private setter and is written only by SetStrings, so it stays empty until a
        /// non-null language pack is assigned.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(InputPanel), new FrameworkPropertyMetadata(string.Empty));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The change callback runs only when a different value is stored, so replacing an element
        /// inside the same array does not rebuild the clusters; call Refresh for that.
        /// </summary>
        public static readonly DependencyProperty InputChannelsProperty = DependencyProperty.Register("InputChannels", typeof(CInputChannel[]), typeof(InputPanel),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnInputChannelsChanged)));
        public CInputChannel[] InputChannels
        {
            get { return (CInputChannel[])GetValue(InputChannelsProperty); }
            set { SetValue(InputChannelsProperty, value); }
        }

        /// <summary>
        /// DrawControl must run first so that SetCommands reaches the clusters it has just created.
        /// </summary>
        static void OnInputChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as InputPanel).DrawControl();
            (d as InputPanel).SetCommands();
        }

        ILanguagePack languagePack = null;
        /// <summary>
        /// Assigning the pack updates Title and also pushes the pack to the clusters already shown,
        /// through SetStrings and SetToolTips.
        /// </summary>
        public ILanguagePack LanguagePack
        { 
            get { return this.languagePack; } 
            set
            {
                this.languagePack = value;
                SetStrings();
            }
        }

        RelayRequest<RequestArgsInputChannelDigitalClip, byte[]> digitalClipRequest = null;
        /// <summary>
        /// Setting the request, or the command below, applies both values again to every current
        /// cluster, so the order in which they are assigned does not matter.
        /// </summary>
        public RelayRequest<RequestArgsInputChannelDigitalClip, byte[]> DigitalClipRequest
        {
            get { return this.digitalClipRequest; }
            set
            {
                this.digitalClipRequest = value;
                SetCommands();
            }
        }

        RelayCommand<CommandArgsInputChannelSensitivity> sensitivityChangedCommand = null;
        public RelayCommand<CommandArgsInputChannelSensitivity> SensitivityChangedCommand
        {
            get { return this.sensitivityChangedCommand; }
            set
            {
                this.sensitivityChangedCommand = value;
                SetCommands();
            }
        }

        public event DataChangedEventHandler DataChanged;
        public HelpId HelpId { get; set; }

        /// <summary>
        /// Null until OnApplyTemplate finds it; DrawControl, SetCommands and SetToolTips do nothing
        /// while it is null.
        /// </summary>
        StackPanel PART_ContentPanel = null;

        static InputPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputPanel), new FrameworkPropertyMetadata(typeof(InputPanel)));
        }

        public InputPanel()
        {
            // The default is already null, so this stores a local value without running the change
            // callback.
            InputChannels = null;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The cast yields null if the template has no StackPanel with this name, and the panel
            // then shows no clusters.
            PART_ContentPanel = Template.FindName("PART_ContentPanel", this) as StackPanel;
            DrawControl();
            SetCommands();

            SetToolTips();
        }

        public void Refresh()
        {
            DrawControl();
            SetCommands();
        }

        void SetStrings()
        {
            // With no pack, Title keeps its previous value.
            if (LanguagePack == null) return;

            Title = CultureManager.GetString(LanguagePack, "6.1");
            SetToolTips();
        }

        /// <summary>
        /// Despite the name, this only hands the current language pack to each cluster, including a
        /// null pack.
        /// </summary>
        void SetToolTips()
        {
            if (PART_ContentPanel != null)
            {
                foreach (InputCluster ic in PART_ContentPanel.Children.OfType<InputCluster>())
                {
                    ic.LanguagePack = this.LanguagePack;
                }
            }
        }

        void DrawControl()
        {
            if (PART_ContentPanel != null)
            {
                // Each rebuild starts from an empty panel, so clusters and the handlers attached
                // to them are never reused.
                PART_ContentPanel.Children.Clear();

                if (InputChannels != null)
                {
                    for (int i = 0; i < InputChannels.Length; i++)
                    {
                        // Channels whose IsEnabled byte equals 0xFE get no cluster; every other
                        // value, 0 included, is shown.
                        if (InputChannels[i].IsEnabled == 0xFE) continue;

                        InputCluster ic = new InputCluster()
                        {
                            Margin = new Thickness(4, 0, 4, 0),
                            Padding = new Thickness(2, 0, 2, 0),
                            FontFamily = this.FontFamily, 
                            FontSize = this.FontSize, 
                            Foreground = this.Foreground,
                            LanguagePack = this.LanguagePack,
                            Style = (Style)FindResource("Qualenia.InputClusterStyle"),
                        };

                        // The cluster's template is applied before InputChannel is assigned, so
                        // the template is in place when the channel arrives.
                        ic.ApplyTemplate();

                        ic.InputChannel = InputChannels[i];
                        // The sender is cast back to read the cluster's current channel at click
                        // time, rather than capturing the loop element.
                        ic.ModifyButtonClicked += (ls, le) => InputSettingsClicked?.Invoke(this, new InputSettingsClickedEventArgs((ls as InputCluster).InputChannel));
                        // The cluster's event args are passed on unchanged; only the sender
                        // changes to this panel.
                        ic.DataChanged += (ls, le) => DataChanged?.Invoke(this, le);

                        PART_ContentPanel.Children.Add(ic);
                    }
                }
            }
        }

        void SetCommands()
        {
            if (PART_ContentPanel == null) return;

            // Null commands are passed through as well, which clears any command a cluster held
            // before.
            foreach (InputCluster ic in PART_ContentPanel.Children.OfType<InputCluster>())
            {
                ic.SensitivityChangedCommand = this.SensitivityChangedCommand;
                ic.DigitalClipRequest = this.DigitalClipRequest;
            }
        }
    }

    #region Classes

    public class InputSettingsClickedEventArgs : EventArgs
    {
        public CInputChannel InputChannel { get; set; }

        public InputSettingsClickedEventArgs(CInputChannel inputChannel)
        {
            InputChannel = inputChannel;
        }
    }

    #endregion
}
