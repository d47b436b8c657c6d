/*
 * Drives the settings dialog content: it localizes its labels, lists the sampling frequencies the
 * device allows and the available language packs, and reflects the stored unit of measure in two
 * radio buttons. LanguagePack, CultureManager and Device each rebuild their dependent strings or
 * list as soon as they are assigned, so they should be set before the template is applied. Nothing
 * is written back while the user edits. ApplyChanges copies the selected frequency into the device
 * and the language, unit and toggle states into the settings manager, then runs
 * SamplingFrequencyChangedCommand with the device's frequency. The reset button's click is
 * forwarded through ResetFactoryDefaultButtonClicked.
 */
using CommandRequest;
using Culture;
using DataModels;
using Settings;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Controls
{
    class SettingsPanel : SettingsPanelBase, ILanguage
    {
        private ILanguagePack languagePack;
        /// <summary>
        /// Setting a pack refreshes every title property at once through SetStrings. A null pack
        /// leaves the old strings in place.
        /// </summary>
        public ILanguagePack LanguagePack { get => languagePack; set { languagePack = value; SetStrings(); } }

        private CultureManager cultureManager;
        /// <summary>
        /// Assigning a manager rebuilds LanguageCollection from its packs; a null manager yields an
        /// empty list.
        /// </summary>
        public CultureManager CultureManager { get => cultureManager; set { cultureManager = value; InitializeLanguageCollection(); } }

        private SettingsManager settingsManager;
        /// <summary>
        /// Read in OnApplyTemplate to preselect the unit radio button and written in ApplyChanges.
        /// When it is null, neither step touches any setting.
        /// </summary>
        public SettingsManager SettingsManager { get => settingsManager; set { settingsManager = value; } }

        /// <summary>
        /// Filled from the device's sampling frequency mask, one item per byte, whenever Device is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty SamplingFrequencyCollectionProperty = DependencyProperty.Register(nameof(SamplingFrequencyCollection), typeof(ObservableCollection<SamplingFrequencyItem>), typeof(SettingsPanel), new PropertyMetadata());
        public ObservableCollection<SamplingFrequencyItem> SamplingFrequencyCollection
        {
            get => (ObservableCollection<SamplingFrequencyItem>)GetValue(SamplingFrequencyCollectionProperty);
            set => SetValue(SamplingFrequencyCollectionProperty, value);
        }

        public static readonly DependencyProperty LanguageCollectionProperty = DependencyProperty.Register(nameof(LanguageCollection), typeof(ObservableCollection<ILanguagePack>), typeof(SettingsPanel), new PropertyMetadata());
        public ObservableCollection<ILanguagePack> LanguageCollection
        {
            get => (ObservableCollection<ILanguagePack>)GetValue(LanguageCollectionProperty);
            set => SetValue(LanguageCollectionProperty, value);
        }

        private CDevice device;
        /// <summary>
        /// Assigning replaces SamplingFrequencyCollection with a new list, which is left empty when
        /// the device is null.
        /// </summary>
        public CDevice Device { get => device; set { device = value; InitializeSamplingFrequencyCollection(); } }

        private bool isDeviceConnected;
        public bool IsDeviceConnected { get => isDeviceConnected; set { isDeviceConnected = value; } }


        #region DependencyProperty

        /// <summary>
        /// Localized label texts for the template. Only SetStrings assigns them, through private
        /// setters.
        /// </summary>
        public static readonly DependencyProperty TitleSamplingFrequencyProperty = DependencyProperty.Register(nameof(TitleSamplingFrequency), typeof(string), typeof(SettingsPanel), new FrameworkPropertyMetadata());
        public string TitleSamplingFrequency
        {
            get => (string)GetValue(TitleSamplingFrequencyProperty);
            private set => SetValue(TitleSamplingFrequencyProperty, value);
        }

        public static readonly DependencyProperty TitleLanguagesProperty = DependencyProperty.Register(nameof(TitleLanguages), typeof(string), typeof(SettingsPanel), new FrameworkPropertyMetadata());
        public string TitleLanguages
        {
            get => (string)GetValue(TitleLanguagesProperty);
            private set => SetValue(TitleLanguagesProperty, value);
        }

        public static readonly DependencyProperty TitleUnitOfMeasureProperty = DependencyProperty.Register(nameof(TitleUnitOfMeasure), typeof(string), typeof(SettingsPanel), new FrameworkPropertyMetadata());
        public string TitleUnitOfMeasure
        {
            get => (string)GetValue(TitleUnitOfMeasureProperty);
            private set => SetValue(TitleUnitOfMeasureProperty, value);
        }

        public static readonly DependencyProperty TitleAutoSnapshotProperty = DependencyProperty.Register(nameof(TitleAutoSnapshot), typeof(string), typeof(SettingsPanel), new FrameworkPropertyMetadata());
        public string TitleAutoSnapshot
        {
            get => (string)GetValue(TitleAutoSnapshotProperty);
            private set => SetValue(TitleAutoSnapshotProperty, value);
        }

        public static readonly DependencyProperty TitleAutoCheckUpdatesProperty = DependencyProperty.Register(nameof(TitleAutoCheckUpdates), typeof(string), typeof(SettingsPanel), new FrameworkPropertyMetadata());
        public string TitleAutoCheckUpdates
        {
            get => (string)GetValue(TitleAutoCheckUpdatesProperty);
            private set => SetValue(TitleAutoCheckUpdatesProperty, value);
        }

        public static readonly DependencyProperty CmUnitOfMeasureProperty = DependencyProperty.Register(nameof(CmUnitOfMeasure), typeof(string), typeof(SettingsPanel), new FrameworkPropertyMetadata());
        public string CmUnitOfMeasure
        {
            get => (string)GetValue(CmUnitOfMeasureProperty);
            private set => SetValue(CmUnitOfMeasureProperty, value);
        }

        public static readonly DependencyProperty InchUnitOfMeasureProperty = DependencyProperty.Register(nameof(InchUnitOfMeasure), typeof(string), typeof(SettingsPanel), new FrameworkPropertyMetadata());
        public string InchUnitOfMeasure
        {
            get => (string)GetValue(InchUnitOfMeasureProperty);
            private set => SetValue(InchUnitOfMeasureProperty, value);
        }

        public static readonly DependencyProperty TitleResetFactoryDefaultProperty = DependencyProperty.Register(nameof(TitleResetFactoryDefault), typeof(string), typeof(SettingsPanel), new FrameworkPropertyMetadata());
        public string TitleResetFactoryDefault
        {
            get => (string)GetValue(TitleResetFactoryDefaultProperty);
            private set => SetValue(TitleResetFactoryDefaultProperty, value);
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Invoked at the end of ApplyChanges; when it is null, that step is skipped.
        /// </summary>
        public RelayCommand<CommandArgsSamplingFrequency> SamplingFrequencyChangedCommand { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the reset button's click args and this panel as sender. The panel itself
        /// resets nothing.
        /// </summary>
        public event EventHandler ResetFactoryDefaultButtonClicked;

        #endregion

        #region Elements

        /// <summary>
        /// Public fields that stay null until OnApplyTemplate runs, and remain null if the template
        /// has no element of that name and type.
        /// </summary>
        public ComboBox PART_SamplingFrequencySelection;
        public ComboBox PART_LanguagesSelection;
        public RadioButton PART_Cm_Uom;
        public RadioButton PART_Inch_Uom;
        public SwitchToggleButton PART_AutoSnapshot;
        public SwitchToggleButton PART_AutoCheckUpdates;

        private Button PART_ResetFactoryDefaultButton;

        #endregion

        #region Methods

        /// <summary>
        /// Called only from the LanguagePack setter, so the titles change only when a new pack is
        /// assigned.
        /// </summary>
        private void SetStrings()
        {
            if (this.LanguagePack == null)
            {
                return;
            }

            this.TitleSamplingFrequency = CultureManager.GetString(this.LanguagePack, "11.1.1");
            this.TitleLanguages = CultureManager.GetString(this.LanguagePack, "11.1.2");
            this.TitleUnitOfMeasure = CultureManager.GetString(this.LanguagePack, "11.1.3");
            this.CmUnitOfMeasure = CultureManager.GetString(this.LanguagePack, "11.1.4");
            this.InchUnitOfMeasure = CultureManager.GetString(this.LanguagePack, "11.1.5");
            this.TitleAutoSnapshot = CultureManager.GetString(this.LanguagePack, "11.1.6");
            this.TitleAutoCheckUpdates = CultureManager.GetString(this.LanguagePack, "11.1.9");
            this.TitleResetFactoryDefault = CultureManager.GetString(this.LanguagePack, "11.1.7");
        }

        private void InitializeSamplingFrequencyCollection()
        {
            // A fresh collection is assigned before the null check, so clearing Device empties the
            // list instead of keeping old frequencies.
            this.SamplingFrequencyCollection = new ObservableCollection<SamplingFrequencyItem>();

            if (this.Device == null) { return; }

            // Assumes that a device's mask array is not null once the device is set.
            for (int i = 0; i < this.Device.SamplingFrequencyMaskCollection.Length; i++)
            {
                this.SamplingFrequencyCollection.Add(new SamplingFrequencyItem(this.Device.SamplingFrequencyMaskCollection[i]));
            }
        }

        private void InitializeLanguageCollection()
        {
            // An empty list is assigned first, so a missing manager or a missing pack array leaves
            // the combo box empty.
            this.LanguageCollection = new ObservableCollection<ILanguagePack>();

            if (this.CultureManager == null) return;

            if (this.CultureManager.LanguagesPacks == null) return;

            for (int i = 0; i < this.CultureManager.LanguagesPacks.Length; i++)
            {
                this.LanguageCollection.Add(this.CultureManager.LanguagesPacks[i]);
            }
        }

        #endregion

        #region Constructors

        static SettingsPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingsPanel), new FrameworkPropertyMetadata(typeof(SettingsPanel)));
        }

        public SettingsPanel()
        {
        }

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template names here differ from the field names: PART_SamplingFrequency and
            // PART_Languages.
            this.PART_SamplingFrequencySelection = Template.FindName("PART_SamplingFrequency", this) as ComboBox;
            this.PART_LanguagesSelection = Template.FindName("PART_Languages", this) as ComboBox;
            this.PART_Cm_Uom = Template.FindName("PART_Cm_Uom", this) as RadioButton;
            this.PART_Inch_Uom = Template.FindName("PART_Inch_Uom", this) as RadioButton;
            // Only the radio button matching the stored unit is checked. Without a settings
            // manager neither one is checked.
            if (this.settingsManager != null)
            {
                if (this.PART_Cm_Uom != null && !this.settingsManager.IsUnitOfMeaseureInInch)
                {
                    this.PART_Cm_Uom.IsChecked = true;
                }
                else if (this.PART_Inch_Uom != null && this.settingsManager.IsUnitOfMeaseureInInch)
                {
                    this.PART_Inch_Uom.IsChecked = true;
                }
            }
            this.PART_AutoSnapshot = Template.FindName("PART_AutoSnapshot", this) as SwitchToggleButton;
            this.PART_AutoCheckUpdates = Template.FindName("PART_AutoCheckUpdates", this) as SwitchToggleButton;

            this.PART_ResetFactoryDefaultButton = Template.FindName("PART_ResetFactoryDefaultButton", this) as Button;
            if (this.PART_ResetFactoryDefaultButton != null)
            {
                ToolTipService.SetShowOnDisabled(this.PART_ResetFactoryDefaultButton, true);
                // Each template application attaches a new handler to the button found in that
                // template.
                this.PART_ResetFactoryDefaultButton.Click += (ls, le) => { this.ResetFactoryDefaultButtonClicked?.Invoke(this, le); };
                // The tooltip and caption are read only here, so LanguagePack must already be set
                // when the template is applied. A later language change does not update them.
                this.PART_ResetFactoryDefaultButton.ToolTip = CultureManager.GetString(this.LanguagePack, "100.25");
                this.PART_ResetFactoryDefaultButton.Content = CultureManager.GetString(this.LanguagePack, "11.1.8");
            }
        }

        /// <summary>
        /// Expects the template to be applied already, since both combo box fields are read without
        /// a null check.
        /// </summary>
        public override void ApplyChanges()
        {
            // The selected item's byte goes straight into Device.SamplingFrequency; with no
            // selection the device keeps its value.
            if (PART_SamplingFrequencySelection.SelectedItem != null && Device != null)
            {
                this.Device.SamplingFrequency = ((SamplingFrequencyItem)this.PART_SamplingFrequencySelection.SelectedItem).ItemValue;
            }

            if (this.settingsManager != null)
            {
                // With no language selected, the stored language code stays as it is.
                if (this.PART_LanguagesSelection.SelectedItem != null)
                {
                    this.settingsManager.LanguageCode = ((ILanguagePack)this.PART_LanguagesSelection.SelectedItem).LanguageCode;
                }

                if (this.PART_Cm_Uom != null && this.PART_Inch_Uom != null)
                {
                    // If neither button is checked, the stored unit stays as it was.
                    if (this.PART_Cm_Uom.IsChecked == true)
                    {
                        this.settingsManager.IsUnitOfMeaseureInInch = false;
                    }
                    else if (this.PART_Inch_Uom.IsChecked == true)
                    {
                        this.settingsManager.IsUnitOfMeaseureInInch = true;
                    }
                }

                if (this.PART_AutoSnapshot != null)
                {
                    // IsChecked is compared with true, so an indeterminate null state is stored as
                    // false.
                    this.settingsManager.AutoSnapshot = this.PART_AutoSnapshot.IsChecked == true;
                }

                if (this.PART_AutoCheckUpdates != null)
                {
                    this.settingsManager.AutoCheckUpdates = this.PART_AutoCheckUpdates.IsChecked == true;
                }
            }

            // Runs on every apply, even when the frequency did not change. It reads Device, so it
            // is skipped while Device is null. CanExecute is queried with null, not with args.
            if (this.SamplingFrequencyChangedCommand != null && this.Device != null)
            {
                CommandArgsSamplingFrequency args = new CommandArgsSamplingFrequency() { SamplingFrequency = this.Device.SamplingFrequency };
                if (this.SamplingFrequencyChangedCommand.CanExecute(null))
                {
                    this.SamplingFrequencyChangedCommand.Execute(args);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs a raw frequency byte with the text that CDevice.GetSamplingFrequencyText returns for
    /// it. The parameterless constructor leaves both properties unset.
    /// </summary>
    public class SamplingFrequencyItem
    {
        public byte ItemValue { get; set; }
        public string ItemDisplay { get; set; }

        public SamplingFrequencyItem()
        {
        }

        public SamplingFrequencyItem(byte value)
        {
            this.ItemValue = value;
            this.ItemDisplay = DataModels.CDevice.GetSamplingFrequencyText(value);
        }
    }

    /// <summary>
    /// Common base for settings panels: a host window reference plus ApplyChanges, which each panel
    /// implements to commit its edited values.
    /// </summary>
    public abstract class SettingsPanelBase : Control
    {
        public Window Owner { get; set; }

        protected SettingsPanelBase() { }

        public abstract void ApplyChanges();
    }
}
