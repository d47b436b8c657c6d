/*
 * A wizard page that shows one feature editor, a FeatureVolatileDefaultPanel, and sets up the host
 * wizard's button bar for it. The host fills the data properties (Features, Device, Sources,
 * Memories, Groups, Zones, UserTuning) and Wizard, then calls LoadPage. LoadPage rebuilds the
 * buttons and creates a fresh panel in ContentGrid, giving it the values those properties hold at
 * that moment. Next and Back first call the panel's ApplyChanges and then navigate. Cancel
 * navigates without applying. Setting LanguagePack refreshes Title at once and also supplies the
 * captions LoadPage uses.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Controls.Feature;

namespace Controls.Wizard.CompleteSetup
{
    public partial class CompleteSetup_P09_VolatileDefault : System.Windows.Controls.UserControl, Controls.Wizard.IWizardPage, Culture.ILanguage
    {
        #region " PROPERTIES "
        // IWizardPage
        public static readonly System.Windows.DependencyProperty WizardProperty =
            System.Windows.DependencyProperty.Register("Wizard", typeof(Controls.Wizard.IWizard), typeof(CompleteSetup_P09_VolatileDefault), new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The host whose four buttons LoadPage rewires and whose navigation methods DoNext, DoBack
        /// and DoCancel call; it must be set before LoadPage runs, or those member accesses throw
        /// NullReferenceException.
        /// </summary>
        public Controls.Wizard.IWizard Wizard
        {
            get { return (Controls.Wizard.IWizard)GetValue(WizardProperty); }
            set { SetValue(WizardProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty TitleProperty =
            System.Windows.DependencyProperty.Register("Title", typeof(string), typeof(CompleteSetup_P09_VolatileDefault), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to an empty string and is only filled by SetStrings from language key "9.0".
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty FeaturesProperty =
            System.Windows.DependencyProperty.Register("Features", typeof(DataModels.CFeature[]), typeof(CompleteSetup_P09_VolatileDefault), new FrameworkPropertyMetadata());

        /// <summary>
        /// LoadVolatileDefaultPanel takes the first entry with Key 2 and casts it to
        /// CFeatureVolatileDefault. When this is null no panel is built. When no entry has Key 2,
        /// First throws InvalidOperationException, and an entry of another type throws
        /// InvalidCastException.
        /// </summary>
        public DataModels.CFeature[] Features
        {
            get { return (DataModels.CFeature[])GetValue(FeaturesProperty); }
            set { SetValue(FeaturesProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty DeviceProperty =
            System.Windows.DependencyProperty.Register("Device", typeof(DataModels.CDevice), typeof(CompleteSetup_P09_VolatileDefault), new FrameworkPropertyMetadata());

        /// <summary>
        /// This and the array properties below have no change callback, so assigning a new value
        /// after LoadPage does not reach a panel that already exists.
        /// </summary>
        public DataModels.CDevice Device
        {
            get { return (DataModels.CDevice)GetValue(DeviceProperty); }
            set { SetValue(DeviceProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty SourcesProperty =
            System.Windows.DependencyProperty.Register("Sources", typeof(DataModels.CSource[]), typeof(CompleteSetup_P09_VolatileDefault), new FrameworkPropertyMetadata());

        public DataModels.CSource[] Sources
        {
            get { return (DataModels.CSource[])GetValue(SourcesProperty); }
            set { SetValue(SourcesProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty MemoriesProperty =
            System.Windows.DependencyProperty.Register("Memories", typeof(DataModels.CMemory[]), typeof(CompleteSetup_P09_VolatileDefault), new FrameworkPropertyMetadata());

        public DataModels.CMemory[] Memories
        {
            get { return (DataModels.CMemory[])GetValue(MemoriesProperty); }
            set { SetValue(MemoriesProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty GroupsProperty =
            System.Windows.DependencyProperty.Register("Groups", typeof(DataModels.CGroup[]), typeof(CompleteSetup_P09_VolatileDefault), new FrameworkPropertyMetadata());

        public DataModels.CGroup[] Groups
        {
            get { return (DataModels.CGroup[])GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty ZonesProperty =
            System.Windows.DependencyProperty.Register("Zones", typeof(DataModels.CZone[]), typeof(CompleteSetup_P09_VolatileDefault), new FrameworkPropertyMetadata());

        public DataModels.CZone[] Zones
        {
            get { return (DataModels.CZone[])GetValue(ZonesProperty); }
            set { SetValue(ZonesProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty UserTuningProperty =
            System.Windows.DependencyProperty.Register("UserTuning", typeof(DataModels.CUserTuning), typeof(CompleteSetup_P09_VolatileDefault), new FrameworkPropertyMetadata());

        public DataModels.CUserTuning UserTuning
        {
            get { return (DataModels.CUserTuning)GetValue(UserTuningProperty); }
            set { SetValue(UserTuningProperty, value); }
        }

        // ILanguagePack
        private Culture.ILanguagePack languagePack;
        /// <summary>
        /// The setter calls SetStrings so Title follows the new pack immediately. Assigning null
        /// leaves the old Title in place.
        /// </summary>
        public Culture.ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set { languagePack = value; SetStrings(); }
        }
        #endregion

        #region " CONSTRUCTOR & DESTRUCTOR "
        public CompleteSetup_P09_VolatileDefault()
        {
            InitializeComponent();
        }
        #endregion

        #region " LANGUAGE"
        private void SetStrings()
        {
            // Without a pack there is nothing to look up, so Title keeps its current value.
            if (LanguagePack == null) { return; }

            this.Title = Culture.CultureManager.GetString(this.LanguagePack, "9.0");
        }
        #endregion

        #region " INTERFACE IWizardPage "
        /// <summary>
        /// Runs each time the page is shown. Next, Back and Cancel go on Button1, Button2 and
        /// Button4; Button3 is hidden and disabled, and its command is cleared. It always returns
        /// 0, whatever happens while building the panel.
        /// </summary>
        public int LoadPage()
        {
            // One shared can-execute predicate that always returns true, so the commands never
            // block themselves.
            var isTrue = new Predicate<object>(x => true);

            this.Wizard.Button1.Text = Culture.CultureManager.GetString(this.LanguagePack, "BTN_next");
            this.Wizard.Button1.IsVisible = true;
            this.Wizard.Button1.IsEnabled = true;
            this.Wizard.Button1.Command = new RelayCommand(isTrue, p => DoNext());

            this.Wizard.Button2.Text = Culture.CultureManager.GetString(this.LanguagePack, "BTN_back");
            this.Wizard.Button2.IsVisible = true;
            this.Wizard.Button2.IsEnabled = true;
            this.Wizard.Button2.Command = new RelayCommand(isTrue, p => DoBack());

            this.Wizard.Button3.Text = string.Empty;
            this.Wizard.Button3.IsVisible = false;
            this.Wizard.Button3.IsEnabled = false;
            this.Wizard.Button3.Command = null;

            this.Wizard.Button4.Text = Culture.CultureManager.GetString(this.LanguagePack, "BTN_cancel");
            this.Wizard.Button4.IsVisible = true;
            this.Wizard.Button4.IsEnabled = true;
            this.Wizard.Button4.Command = new RelayCommand(isTrue, p => DoCancel());

            // Clears the grid so that showing the page again, for example after Back from the next
            // page, does not stack a second panel beside the first.
            if (this.ContentGrid != null) { this.ContentGrid.Children.Clear(); }

            // 9
            LoadVolatileDefaultPanel();



            return 0;
        }

        /// <summary>
        /// ApplyChanges runs before GoToNextPage so the panel's edits are committed before the
        /// wizard moves on. It is skipped when no panel was ever built.
        /// </summary>
        private void DoNext()
        {
            if (this.featureVolatileDefaultPanel != null)
            {
                this.featureVolatileDefaultPanel.ApplyChanges();
            }

            this.Wizard.GoToNextPage();
        }

        /// <summary>
        /// Applies edits the same way as DoNext, so stepping back does not drop what was entered on
        /// this page.
        /// </summary>
        private void DoBack()
        {
            if (this.featureVolatileDefaultPanel != null)
            {
                this.featureVolatileDefaultPanel.ApplyChanges();
            }

            this.Wizard.GoToPreviousPage();
        }

        /// <summary>
        /// Unlike Next and Back, this does not call ApplyChanges, so edits still held in the panel
        /// are not pushed back before Cancel.
        /// </summary>
        private void DoCancel()
        {


            this.Wizard.Cancel();
        }
        #endregion

        #region " PAGE CONTENT "
        /// <summary>
        /// The panel created by the latest LoadVolatileDefaultPanel call, or null until one is
        /// built. DoNext and DoBack use it to apply edits.
        /// </summary>
        private Controls.Feature.FeatureVolatileDefaultPanel featureVolatileDefaultPanel;
        private void LoadVolatileDefaultPanel()
        {
            // With no grid there is nowhere to host the panel, so nothing is built and the field
            // keeps its previous value.
            if (this.ContentGrid == null) { return; }

            if (this.Features != null)
            {
                // Both change commands are null, so the panel sends no notifications back to this
                // page. FindResource throws ResourceReferenceKeyNotFoundException if the style key
                // cannot be resolved.
                featureVolatileDefaultPanel = new Feature.FeatureVolatileDefaultPanel()
                {
                    FeatureVolatileDefault = (DataModels.CFeatureVolatileDefault)this.Features.First(o => o.Key == 2),
                    Device = this.Device,
                    Sources = this.Sources,
                    Memories = this.Memories,
                    Groups = this.Groups,
                    Zones = this.Zones,
                    UserTuning = this.UserTuning,

                    LanguagePack = this.LanguagePack,

                    FeatureDataChangedCommand = null,
                    FeatureFieldChangedCommand = null,

                    HorizontalAlignment = HorizontalAlignment.Left,

                    Style = (System.Windows.Style)this.FindResource("QualeniaFeatures.FeatureVolatileDefaultStyle")
                };
                // The panel is added only after all its properties are set in the initializer.
                this.ContentGrid.Children.Add(featureVolatileDefaultPanel);
            }
        }
        #endregion
    }
}
