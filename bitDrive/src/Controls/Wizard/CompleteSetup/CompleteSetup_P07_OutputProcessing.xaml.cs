/*
 * Sets up a wizard page that, when loaded, takes over the host wizard's four shared buttons and
 * rebuilds its content grid with a localized heading. Button1, Button2 and Button4 become Next,
 * Back and Cancel, and their commands forward to the wizard's GoToNextPage, GoToPreviousPage and
 * Cancel; Button3 is hidden. Localized text comes from the language pack through CultureManager,
 * and assigning LanguagePack refreshes the Title. The host must assign Wizard before calling
 * LoadPage, because every button setup line dereferences it.
 */
using DataModels;
using System;
using System.Windows;
using System.Windows.Controls;
using Extensions;
using Culture;
using System.Windows.Media;

namespace Controls.Wizard.CompleteSetup
{
  /// <summary>
  /// Interaction logic for CompleteSetup_P07_OutputProcessing.xaml
  /// </summary>
  public partial class CompleteSetup_P07_OutputProcessing : UserControl, IWizardPage, ILanguage
  {
    #region Initialization
    public CompleteSetup_P07_OutputProcessing()
    {
      // Builds the XAML-defined tree, which creates ContentGrid before LoadPage uses it.
      InitializeComponent();
    }
    #endregion

    #region Dependency Properties
    public IWizard Wizard { get { return (IWizard)GetValue(WizardProperty); } set { SetValue(WizardProperty, value); } }
    public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
    public static readonly DependencyProperty WizardProperty = DependencyProperty.Register("Wizard", typeof(IWizard), typeof(CompleteSetup_P07_OutputProcessing), new PropertyMetadata(null));
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CompleteSetup_P07_OutputProcessing), new PropertyMetadata(string.Empty));
    #endregion

    private ILanguagePack languagePack;
    public ILanguagePack LanguagePack
    {
      get { return languagePack; }
      // Calling SetStrings from the setter means the title follows whichever pack is assigned
      // last.
      set { languagePack = value; SetStrings(); }
    }

    private void SetStrings()
    {
      // With no pack, Title keeps its empty-string default until a pack is assigned.
      if (LanguagePack == null) return;

      Title = CultureManager.GetString(LanguagePack, "7.0");
    }

    #region Public Functions
    public int LoadPage()
    {
      // Each command can always execute, so whether a button can be used is controlled only
      // through IsEnabled.
      Predicate<object> isTrue = (x) => true;

      Wizard.Button1.Text = CultureManager.GetString(LanguagePack, "BTN_next");
      Wizard.Button1.IsVisible = true;
      Wizard.Button1.IsEnabled = true;
      Wizard.Button1.Command = new RelayCommand(isTrue, p => DoNext());

      Wizard.Button2.Text = CultureManager.GetString(LanguagePack, "BTN_back");
      Wizard.Button2.IsVisible = true;
      Wizard.Button2.IsEnabled = true;
      Wizard.Button2.Command = new RelayCommand(isTrue, p => DoBack());

      Wizard.Button3.Text = string.Empty;
      Wizard.Button3.IsVisible = false;
      Wizard.Button3.IsEnabled = false;
      // A null Command, together with the hidden and disabled state, makes Button3 inert on this
      // page.
      Wizard.Button3.Command = null;

      Wizard.Button4.Text = CultureManager.GetString(LanguagePack, "BTN_cancel");
      Wizard.Button4.IsVisible = true;
      Wizard.Button4.IsEnabled = true;
      Wizard.Button4.Command = new RelayCommand(isTrue, p => DoCancel());

      if (ContentGrid != null)
      {
        // Clearing rows, columns and children first lets LoadPage run again without stacking
        // duplicate definitions or controls.
        ContentGrid.RowDefinitions.Clear();
        ContentGrid.ColumnDefinitions.Clear();
        ContentGrid.Children.Clear();

        // Column 0 sizes to its content, and the four star columns split the remaining width
        // equally.
        ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
        ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

        // TryFindResource returns null instead of throwing when the brush key is not found.
        TextBlock textBlock = new TextBlock() { Text = CultureManager.GetString(LanguagePack, "7.1"), Margin = new Thickness(4, 4, 4, 12), VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left, Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), TextWrapping = TextWrapping.Wrap };

        ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
        Grid.SetRow(textBlock, 0);
        Grid.SetColumn(textBlock, 0);
        // Starting at column 0 with a span of 4, the heading covers columns 0 to 3 of the five
        // columns, leaving column 4 outside it.
        Grid.SetColumnSpan(textBlock, 4);
        ContentGrid.Children.Add(textBlock);
      }

      PlotPageLayout();

      // Always returns 0.
      return 0;
    }
    #endregion

    #region Home Button Functions
    private void DoNext()
    {
      Wizard.GoToNextPage();
    }

    private void DoBack()
    {
      Wizard.GoToPreviousPage();
    }

    private void DoCancel()
    {
      Wizard.Cancel();
    }

    private void PlotPageLayout()
    {
    }
    #endregion
  }
}
