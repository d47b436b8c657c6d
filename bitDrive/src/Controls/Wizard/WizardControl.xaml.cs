/*
 * Hosts a multi-page wizard. WizardSetup supplies the page list, CurrentPageIndex selects the
 * visible page, and four button configurations are exposed for the XAML to bind. GoToNextPage,
 * GoToPreviousPage and GoToPage only change CurrentPageIndex; its change callback loads the chosen
 * page, shows it, updates the title and recolors the step list. Start must run after WizardSetup
 * is assigned, because it builds one step label per page and then moves to the first page. Cancel
 * and Done do not navigate; they only raise OnWizardEvent for the owner to act on.
 */
#region - Namespaces -
using Controls.Wizard.CompleteSetup;
using Culture;
using Link;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
#endregion

namespace Controls.Wizard
{
    /// <summary>
    /// Logica di interazione per WizardControl.xaml
    /// </summary>
    public partial class WizardControl : UserControl, IWizard
    {
        /// <summary>
        /// Raised with an outcome code by Cancel and Done; with no subscriber the call does
        /// nothing.
        /// </summary>
        public delegate void WizardEventHandler(object sender, WizardEventArgs e);
        public event WizardEventHandler OnWizardEvent;

        #region - Dependency properties -

        public static readonly DependencyProperty WizardSetupProperty = DependencyProperty.Register(
            nameof(WizardSetup),
            typeof(WizardSetupBase),
            typeof(WizardControl),
            new PropertyMetadata(null));

        public static readonly DependencyProperty CurrentPageTitleProperty = DependencyProperty.Register(
           nameof(CurrentPageTitle),
           typeof(string),
           typeof(WizardControl),
           new PropertyMetadata(null));

        /// <summary>
        /// Nullable so that null can mean no page is shown; every change runs
        /// OnCurrentPageIndexChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentPageIndexProperty = DependencyProperty.Register(
           nameof(CurrentPageIndex),
           typeof(int?),
           typeof(WizardControl),
           new PropertyMetadata(null, OnCurrentPageIndexChanged));

        /// <summary>
        /// The default instance held in this metadata is one object, shared by every WizardControl
        /// that has not set its own value.
        /// </summary>
        public static readonly DependencyProperty Button1Property = DependencyProperty.Register(
            nameof(Button1),
            typeof(WizardButtonConfiguration),
            typeof(WizardControl),
            new PropertyMetadata(new WizardButtonConfiguration()));

        public static readonly DependencyProperty Button2Property = DependencyProperty.Register(
            nameof(Button2),
            typeof(WizardButtonConfiguration),
            typeof(WizardControl),
            new PropertyMetadata(new WizardButtonConfiguration()));

        public static readonly DependencyProperty Button3Property = DependencyProperty.Register(
           nameof(Button3),
           typeof(WizardButtonConfiguration),
           typeof(WizardControl),
           new PropertyMetadata(new WizardButtonConfiguration()));

        public static readonly DependencyProperty Button4Property = DependencyProperty.Register(
           nameof(Button4),
           typeof(WizardButtonConfiguration),
           typeof(WizardControl),
           new PropertyMetadata(new WizardButtonConfiguration()));
        #endregion

        #region - Interface IWizard Properties -

        public WizardSetupBase WizardSetup
        {
            get { return (WizardSetupBase)GetValue(WizardSetupProperty); }
            set { SetValue(WizardSetupProperty, value); }
        }

        public string CurrentPageTitle 
        {
            get { return (string)GetValue(CurrentPageTitleProperty); }
            set { SetValue(CurrentPageTitleProperty, value); }
        }

        public int? CurrentPageIndex 
        {
            set { SetValue(CurrentPageIndexProperty, value); }
            get { return (int?)GetValue(CurrentPageIndexProperty); } 
        }
       
        #endregion

        #region - Dependency property callback -

        /// <summary>
        /// Runs only when the value actually changes. For an index in range it calls LoadPage
        /// before showing the page, then copies the page title. An out-of-range index or a missing
        /// WizardSetup leaves the current content in place while the highlight still moves: with
        /// three pages, index 3 loads nothing and resets every step label to the default color.
        /// Null clears the content and the title.
        /// </summary>
        private static void OnCurrentPageIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d is WizardControl wizzard) == false)
                return;

            var currentIndex = (int?)e.NewValue;
            if (currentIndex.HasValue)
            {
                if (wizzard.WizardSetup != null)
                {
                    if ((0 <= currentIndex) && (currentIndex < wizzard.WizardSetup.Pages.Count))
                    {
                        wizzard.WizardSetup.Pages[currentIndex.Value].LoadPage();
                        wizzard.WizardCurrentContent.Content = wizzard.WizardSetup.Pages[currentIndex.Value];
                        wizzard.CurrentPageTitle = wizzard.WizardSetup.Pages[currentIndex.Value].Title;
                    }
                }
            }
            else
            {
                wizzard.WizardCurrentContent.Content = null;
                wizzard.CurrentPageTitle = string.Empty;
            }

            // Runs for every value, null included, so a null index leaves no step highlighted.
            wizzard.HighlightWizardStep(currentIndex);
        }

        #endregion

        #region - Wizard buttons configuration dependency property -

        public WizardButtonConfiguration Button1
        {
            get { return (WizardButtonConfiguration)GetValue(Button1Property); }
            set { SetValue(Button1Property, value); }
        }

        public WizardButtonConfiguration Button2
        {
            get { return (WizardButtonConfiguration)GetValue(Button2Property); }
            set { SetValue(Button2Property, value); }
        }

        public WizardButtonConfiguration Button3
        {
            get { return (WizardButtonConfiguration)GetValue(Button3Property); }
            set { SetValue(Button3Property, value); }
        }

        public WizardButtonConfiguration Button4
        {
            get { return (WizardButtonConfiguration)GetValue(Button4Property); }
            set { SetValue(Button4Property, value); }
        }

        #endregion

        #region - Constructor / destructor -

        public WizardControl()
        {
            // Gives each control its own button configurations in place of the shared metadata
            // default, so setting one control's button text cannot change another's.
            SetCurrentValue(Button1Property, new WizardButtonConfiguration());
            SetCurrentValue(Button2Property, new WizardButtonConfiguration());
            SetCurrentValue(Button3Property, new WizardButtonConfiguration());
            SetCurrentValue(Button4Property, new WizardButtonConfiguration());
            InitializeComponent();
        }

        #endregion

        #region - Interface IWizard methods -

        /// <summary>
        /// Goto first page
        /// </summary>
        public void Start()
        {
            // The labels are built first, so that when page 0 is selected there is a label to
            // highlight.
            InitializeWizardStepsList(); 
            // Setting null first forces the change callback to fire even when the index is already
            // 0, so a restart reloads the first page; the null pass also clears the content and
            // the highlight.
            CurrentPageIndex = null;
            CurrentPageIndex = 0;
        }

        /// <summary>
        /// Goto to next page
        /// </summary> 
        public void GoToNextPage()
        {
            if (CurrentPageIndex != null && WizardSetup != null)
            {
                // Moves only while a later page exists. At index 1 of three pages, 2 < 3, so the
                // index becomes 2; at index 2 the test 3 < 3 fails and the index stays.
                if (CurrentPageIndex + 1 < WizardSetup.Pages.Count)
                {
                    CurrentPageIndex = CurrentPageIndex + 1;
                }
            }
        }

        /// <summary>
        /// Goto to previous page
        /// </summary>
        public void GoToPreviousPage()
        {
            if (CurrentPageIndex != null && WizardSetup != null)
            {
                // Stops at the first page; a null index or a missing setup also leaves the wizard
                // where it is.
                if (CurrentPageIndex > 0)
                {
                    CurrentPageIndex = CurrentPageIndex - 1;
                }
            }
        }

        public void GoToPage(int pageIndex)
        {
            if (WizardSetup != null)
            {
                // An index outside 0..Count-1 is ignored, not clamped. Unlike the step methods,
                // this also works when the current index is null.
                if ((0 <= pageIndex) && (pageIndex < WizardSetup.Pages.Count))
                {
                    CurrentPageIndex = pageIndex;
                }
            }
        }

        public void Cancel()
        {
            // Only reports the request; any confirmation or closing is left to the subscriber.
            OnWizardEvent?.Invoke(this, new WizardEventArgs(WizardResult.WizardCanceled));
        }

        public void Done()
        {
            OnWizardEvent?.Invoke(this, new WizardEventArgs(WizardResult.WizardCompleted));
        }

        #endregion

        #region - Wizard steps management -

        /// <summary>
        /// Adds one centered label per page to the single-column WizardSteps grid and tags each
        /// label with its page index, so HighlightWizardStep can match it. FindResource throws if
        /// the foreground brush key cannot be resolved.
        /// </summary>
        private void InitializeWizardStepsList()
        {
            // Uniform grid not null
            if (WizardSteps == null)
                return;

            // Wizard setup not null
            if (WizardSetup == null)
                return;

            // Uniform grid attributes and format
            WizardSteps.Columns = 1;
            WizardSteps.Rows = WizardSetup.Pages.Count;

            for (int i = 0; i < WizardSetup.Pages.Count; i++)
            {
                Label label = new Label()
                {
                    Tag = i,
                    Content = WizardSetup.Pages[i].Title,
                    Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.White.Foreground"),
                    Margin = new Thickness(2),
                    Padding = new Thickness(2),
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                };
                WizardSteps.Children.Add(label);
            }
        }

        /// <summary>
        /// Colors red the label whose tag equals pageIndex and resets all others to the default
        /// foreground brush. Children that are not labels are left alone, and a null or unmatched
        /// index leaves every label at the default.
        /// </summary>
        private void HighlightWizardStep(int? pageIndex)
        {
            // Uniform grid not null
            if (WizardSteps == null)
                return;

            // Wizard setup not null
            if (WizardSetup == null)
                return;

            foreach (FrameworkElement frameworkElement in WizardSteps.Children)
            {
                if (frameworkElement is Label label)
                {
                    if (pageIndex != null)
                    {
                        if ((int)label.Tag == pageIndex)
                        {
                            label.Foreground = System.Windows.Media.Brushes.Red;
                            // Skips the reset below so that the highlighted label keeps its red.
                            continue;
                        }
                    }
                    label.Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.White.Foreground");
                }
            }
        }

        #endregion
    }
}
