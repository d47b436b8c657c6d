/*
 * Shows one user tuning as a single toggle button with a tooltip panel beside it, and lets the
 * user switch the tuning on or off. The UserTuning and SamplingFrequency dependency properties and
 * OnApplyTemplate all lead to DrawControl. DrawControl rebuilds the toggle and tooltip and decides
 * whether the advanced settings button is usable. Toggling writes 1 or 0 into
 * UserTuning.IsEnabled, raises DataChanged with a cloned before-state, and runs the optional
 * command. SelectUserTuning lets callers set the toggle from outside by its tag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using CommandRequest;
using DataInterfaces;
using Culture;
using Help;
using DataModels;
using System.Windows.Controls.Primitives;

namespace Controls
{
    public class UserTuningPanel : Control, ILanguage, INotifyDataChanged
    {
        #region Fields

        public static readonly DependencyProperty TitleProperty;
        public static readonly DependencyProperty UserTuningProperty;
        public static readonly DependencyProperty SamplingFrequencyProperty;

        private ILanguagePack languagePack;
        /// <summary>
        /// Clone taken when UserTuning is replaced; its IsEnabled is synced after each toggle so
        /// the next DataChanged receives the prior state.
        /// </summary>
        private CUserTuning prevUserTuning;

        private StackPanel PART_ContentPanel;
        /// <summary>
        /// Receives the UserTuningToolTip built in DrawControl; drawing is skipped unless both this
        /// grid and the content panel exist.
        /// </summary>
        private Grid PART_ContentTooltip;
        private Button PART_AdvancedSettingsButton;
        private Button PART_HelpButton;

        #endregion

        #region Properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }
        public CUserTuning UserTuning
        {
            get { return (CUserTuning)GetValue(UserTuningProperty); }
            set { SetValue(UserTuningProperty, value); }
        }
        /// <summary>
        /// Clones only a non-null value; on null, prevUserTuning keeps the earlier clone while the
        /// redraw removes the toggle.
        /// </summary>
        private static void OnUserTuningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserTuningPanel utp = d as UserTuningPanel;

            if (utp.UserTuning != null)
            {
                utp.prevUserTuning = (CUserTuning)utp.UserTuning.Clone();
            }
            utp.DrawControl();
        }
        public byte SamplingFrequency
        {
            get { return (byte)GetValue(SamplingFrequencyProperty); }
            set { SetValue(SamplingFrequencyProperty, value); }
        }
        /// <summary>
        /// The new frequency is written into the bound tuning object itself before the redraw, so
        /// the rebuilt tooltip and any other holder of that object see it.
        /// </summary>
        private static void OnSamplingFrequencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserTuningPanel utp = d as UserTuningPanel;
            if (utp.UserTuning != null)
            {
                utp.UserTuning.SamplingFrequency = utp.SamplingFrequency;
            }
            
            utp.DrawControl();
        }
        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set { languagePack = value; SetStrings(); }
        }
        /// <summary>
        /// Optional; runs after each toggle with the new IsEnabled value when CanExecute(null)
        /// returns true.
        /// </summary>
        public RelayCommand<CommandArgsUserTuningIsEnabled> UserTuningIsEnabledCommand { get; set; }

        #endregion

        #region Events

        public event DataChangedEventHandler DataChanged;

        #endregion

        #region INotifyDataChanged

        public HelpId HelpId { get; set; }

        #endregion

        #region Events Handlers

        public event EventHandler AdvancedSettingsClicked;

        #endregion

        #region IHelpEventHandling

        public event HelpRequestEventHandler HelpClicked;

        #endregion

        #region Ctor

        static UserTuningPanel()
        {
            // UserTuning and SamplingFrequency redraw through their callbacks; Title is written
            // only by SetStrings.
            TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(UserTuningPanel), new FrameworkPropertyMetadata(string.Empty));

            UserTuningProperty = DependencyProperty.Register("UserTuning", typeof(CUserTuning), typeof(UserTuningPanel),
              new FrameworkPropertyMetadata(new PropertyChangedCallback(OnUserTuningChanged)));

            SamplingFrequencyProperty = DependencyProperty.Register("SamplingFrequency", typeof(byte), typeof(UserTuningPanel),
              new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSamplingFrequencyChanged)));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UserTuningPanel),
            new FrameworkPropertyMetadata(typeof(UserTuningPanel)));
        }

        public UserTuningPanel()
        {
            UserTuning = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A missing content panel or tooltip grid disables drawing entirely, while the buttons are
        /// optional. Tooltips are set again because SetStrings may have run before the buttons were
        /// found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ContentPanel = Template.FindName("PART_ContentPanel", this) as StackPanel;
            PART_ContentTooltip = Template.FindName("PART_ContentTooltip", this) as Grid;

            PART_AdvancedSettingsButton = Template.FindName("PART_AdvancedSettingsButton", this) as Button;
            if (PART_AdvancedSettingsButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_AdvancedSettingsButton, true);
                PART_AdvancedSettingsButton.Click += (ls, le) =>
                {
                    AdvancedSettingsClicked?.Invoke(this, new EventArgs());
                };
            }

            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                PART_HelpButton.Click += (ls, le) =>
                {
                    HelpClicked?.Invoke(ls, HelpId);
                };
            }

            DrawControl();
            SetToolTips();
        }

        /// <summary>
        /// Redraws for callers that changed the UserTuning contents in place, which raises no
        /// property callback.
        /// </summary>
        public void Refresh()
        {
            DrawControl();
        }

        /// <summary>
        /// Checks the toggle whose Tag equals the index and unchecks the others. Because handlers
        /// are attached, each actual state change runs OnChecked or OnUnchecked, raising
        /// DataChanged and the command. With the single toggle tagged 1, passing 1 switches the
        /// tuning on and any other value switches it off.
        /// </summary>
        public void SelectUserTuning(byte userTuningIndex)
        {
            if (PART_ContentPanel != null)
            {
                IEnumerable<ToggleButton> radioButtons = PART_ContentPanel.Children.OfType<ToggleButton>();
                foreach (ToggleButton tb in radioButtons)
                {
                    tb.IsChecked = ((byte)tb.Tag == userTuningIndex);
                }
            }
        }

        #endregion

        #region Private Methods

        private void SetStrings()
        {
            if (LanguagePack == null) return;

            //Title
            Title = CultureManager.GetString(LanguagePack, "34.0");

            SetToolTips();
        }

        private void SetToolTips()
        {
            if (PART_AdvancedSettingsButton != null)
            {
                PART_AdvancedSettingsButton.ToolTip = CultureManager.GetString(LanguagePack, "100.13");
            }

            if (PART_HelpButton != null)
            {
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
            }
        }

        /// <summary>
        /// Clears both panels and, when a tuning is present, builds one toggle and one tooltip. The
        /// inner block fixes i at 0, so the toggle's Tag is 1. Advanced settings is enabled only
        /// for a non-null tuning whose IsEnabled is above zero, so a null tuning disables it.
        /// </summary>
        private void DrawControl()
        {
            if (PART_ContentPanel == null
            ||  PART_ContentTooltip == null)
            {
                return;
            }

            PART_ContentPanel.Children.Clear();
            PART_ContentTooltip.Children.Clear();

            if (UserTuning != null)
            {
                int i = 0;
                {
                    // The tooltip holds the same UserTuning reference and the current frequency; a
                    // NaN height lets it size to its content.
                    UserTuningToolTip tuningToolTip = new UserTuningToolTip
                    {
                        UserTuning = UserTuning,
                        SamplingFrequency = SamplingFrequency,
                        Width = 120.0,
                        Height = double.NaN,
                        Margin = new Thickness(6.0),
                        Background = Brushes.Transparent,
                        Style = (Style)FindResource("Qualenia.UserTuningToolTipPanel"),
                    };

                    ToggleButton tb = new ToggleButton
                    {
                        Tag = (byte)(i + 1),
                        Width = 72.0,
                        Height = 32.0,
                        Margin = new Thickness(2),
                        Foreground = this.Foreground,
                        FontFamily = this.FontFamily,
                        FontSize = this.FontSize,
                        Style = (Style)FindResource("Qualenia.LightToggleButtonStyle"),
                        IsEnabled = true
                    };

                    // The binding has no source, so the content is the Tag property of the
                    // UserTuning in DataContext, not the toggle's own Tag.
                    Binding binding = new Binding("Tag")
                    {
                        Mode = BindingMode.OneWay
                    };

                    tb.DataContext = UserTuning;
                    tb.SetBinding(ContentControl.ContentProperty, binding);

                    // The initial state follows IsEnabled and is set before the handlers are
                    // attached, so a redraw raises no DataChanged.
                    if (UserTuning.IsEnabled > 0)
                    {
                        tb.IsChecked = true;
                    }
                    else
                    {
                        tb.IsChecked = false;
                    }

                    tb.Checked += OnChecked;
                    tb.Unchecked += OnUnchecked;

                    PART_ContentPanel.Children.Add(tb);
                    PART_ContentTooltip.Children.Add(tuningToolTip);
                }
            }

            if (PART_AdvancedSettingsButton != null)
            {
                PART_AdvancedSettingsButton.IsEnabled = UserTuning != null && UserTuning.IsEnabled > 0;
            }
        }

        /// <summary>
        /// Unlike DrawControl, a null tuning leaves the button state untouched here.
        /// </summary>
        private void SetButtonsLayout()
        {
            if (UserTuning == null) return;

            if (PART_AdvancedSettingsButton != null)
            {
                PART_AdvancedSettingsButton.IsEnabled = UserTuning.IsEnabled > 0;
            }
        }

        /// <summary>
        /// IsChecked is a nullable bool, so comparing to false skips the indeterminate state. The
        /// tuning is switched off and the button refreshed. DataChanged then receives the old and
        /// new objects before the snapshot is synced.
        /// </summary>
        private void OnUnchecked(object sender, RoutedEventArgs e)
        {
            ToggleButton radioButton = sender as ToggleButton;

            if (UserTuning != null)
            {
                if (radioButton.IsChecked == false)
                {
                    UserTuning.IsEnabled = 0;
                    SetButtonsLayout();

                    DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning, UserTuning));
                    prevUserTuning.IsEnabled = UserTuning.IsEnabled;

                    if (UserTuningIsEnabledCommand != null)
                    {
                        CommandArgsUserTuningIsEnabled args = new CommandArgsUserTuningIsEnabled
                        {
                            IsEnabled = UserTuning.IsEnabled,
                        };
                        if (UserTuningIsEnabledCommand.CanExecute(null))
                        {
                            UserTuningIsEnabledCommand.Execute(args);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of OnUnchecked that writes 1, which SetButtonsLayout turns into an enabled
        /// advanced settings button.
        /// </summary>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            ToggleButton radioButton = sender as ToggleButton;

            if (UserTuning != null)
            {
                if (radioButton.IsChecked == true)
                {
                    UserTuning.IsEnabled = 1;
                    SetButtonsLayout();

                    DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning, UserTuning));
                    prevUserTuning.IsEnabled = UserTuning.IsEnabled;

                    if (UserTuningIsEnabledCommand != null)
                    {
                        CommandArgsUserTuningIsEnabled args = new CommandArgsUserTuningIsEnabled
                        {
                            IsEnabled = UserTuning.IsEnabled,
                        };
                        if (UserTuningIsEnabledCommand.CanExecute(null))
                        {
                            UserTuningIsEnabledCommand.Execute(args);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
