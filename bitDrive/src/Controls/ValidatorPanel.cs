/*
 * Shows validation results in three tabbed lists, one per result type, and puts a count in each
 * tab header. Setting ValidatorResults, or applying the template, runs DrawControl. DrawControl
 * clears the three panels, recounts errors, warnings and infos, refreshes the headers through
 * SetStrings and rebuilds one row per result. SetStrings and DrawControl share the three count
 * fields, so the headers show the latest totals only after DrawControl has counted. Both methods
 * do nothing while the template parts are null, so results set before OnApplyTemplate are drawn
 * once the template is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Controls
{
    public class ValidatorPanel : Control, Culture.ILanguage
    {
        /// <summary>
        /// No default value is given, so the property starts as null. Only assigning a new array
        /// fires the callback; changing elements inside the same array does not trigger a redraw.
        /// </summary>
        public static readonly DependencyProperty ValidatorResultsProperty =
            DependencyProperty.Register("ValidatorResults", typeof(DataInterfaces.DataValidationResult[]), typeof(ValidatorPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnValidatorResultsChanged)));

        public DataInterfaces.DataValidationResult[] ValidatorResults
        {
            get { return (DataInterfaces.DataValidationResult[])GetValue(ValidatorResultsProperty); }
            set { SetValue(ValidatorResultsProperty, value); }
        }

        /// <summary>
        /// Runs for every new array, even before the template is applied. In that case DrawControl
        /// returns at once because the content panels are still null.
        /// </summary>
        private static void OnValidatorResultsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ValidatorPanel).DrawControl();
        }

        private Culture.ILanguagePack languagePack = null;
        /// <summary>
        /// Setting the pack rewrites the tab headers straight away with the current counts. While
        /// the pack is null, SetStrings leaves the headers untouched.
        /// </summary>
        public Culture.ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set { languagePack = value; SetStrings(); }
        }

        static ValidatorPanel()
        {
            // Makes WPF look up the default style keyed by this type, which has to supply the
            // template and the PART_ elements fetched in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValidatorPanel), new FrameworkPropertyMetadata(typeof(ValidatorPanel)));
        }

        public ValidatorPanel()
        {
        }

        /// <summary>
        /// Each template part stays null if the template has no element of that name and type, and
        /// every use below checks for null first.
        /// </summary>
        private TabControl PART_TabControl;
        private TextBlock PART_ErrorTabTextBox;
        private TextBlock PART_WarningTabTextBox;
        private TextBlock PART_InfoTabTextBox;
        private StackPanel PART_ContentError;
        private StackPanel PART_ContentWarning;
        private StackPanel PART_ContentInfo;

        /// <summary>
        /// Counts per result type, written only by DrawControl and read by SetStrings to build the
        /// tab headers.
        /// </summary>
        private int errorCount = 0;
        private int warningCount = 0;
        private int infoCount = 0;

        /// <summary>
        /// Fetches the parts by name, then writes the headers and rebuilds the lists, so results
        /// assigned before the template existed appear now.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_TabControl = this.Template.FindName("PART_TabControl", this) as TabControl;
            PART_ErrorTabTextBox = this.Template.FindName("PART_ErrorTabTextBox", this) as TextBlock;
            PART_WarningTabTextBox = this.Template.FindName("PART_WarningTabTextBox", this) as TextBlock;
            PART_InfoTabTextBox = this.Template.FindName("PART_InfoTabTextBox", this) as TextBlock;
            PART_ContentError = this.Template.FindName("PART_ContentError", this) as StackPanel;
            PART_ContentWarning = this.Template.FindName("PART_ContentWarning", this) as StackPanel;
            PART_ContentInfo = this.Template.FindName("PART_ContentInfo", this) as StackPanel;

            SetStrings();
            DrawControl();
        }

        /// <summary>
        /// Each header is the count, a space and a localized string. A count of exactly 1 uses the
        /// first key of its pair, and any other count, 0 included, uses the second. Example:
        /// errorCount 3 gives "3 " followed by the string for key 19.0.2. A header is skipped when
        /// its TextBlock part is null.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null) return;
            if (PART_ErrorTabTextBox != null)
            {
                if (errorCount == 1)
                {
                    PART_ErrorTabTextBox.Text = errorCount.ToString() + " " + Culture.CultureManager.GetString(LanguagePack, "19.0.1");
                }
                else
                {
                    PART_ErrorTabTextBox.Text = errorCount.ToString() + " " + Culture.CultureManager.GetString(LanguagePack, "19.0.2");
                }
            }
            if (PART_WarningTabTextBox != null)
            {
                if (warningCount == 1)
                {
                    PART_WarningTabTextBox.Text = warningCount.ToString() + " " + Culture.CultureManager.GetString(LanguagePack, "19.0.3");
                }
                else
                {
                    PART_WarningTabTextBox.Text = warningCount.ToString() + " " + Culture.CultureManager.GetString(LanguagePack, "19.0.4");
                }
            }
            if (PART_InfoTabTextBox != null)
            {
                if (infoCount == 1)
                {
                    PART_InfoTabTextBox.Text = infoCount.ToString() + " " + Culture.CultureManager.GetString(LanguagePack, "19.0.5");
                }
                else
                {
                    PART_InfoTabTextBox.Text = infoCount.ToString() + " " + Culture.CultureManager.GetString(LanguagePack, "19.0.6");
                }
            }
        }

        private void DrawControl()
        {
            // All three panels are needed because every result is routed to one of them; if any is
            // null, nothing is cleared or counted.
            if (PART_ContentError != null && PART_ContentWarning != null && PART_ContentInfo != null)
            {
                PART_ContentError.Children.Clear();
                PART_ContentWarning.Children.Clear();
                PART_ContentInfo.Children.Clear();
                // The counts are reset before recounting, so a new array replaces the old totals
                // instead of adding to them.
                errorCount = 0;
                warningCount = 0;
                infoCount = 0;
                if (ValidatorResults != null)
                {
                    // The first pass only counts, so SetStrings can show the final totals before
                    // any row is built. A result whose type is none of the three is not counted.
                    for (int i = 0; i < ValidatorResults.Length; i++)
                    {
                        if (ValidatorResults[i].Type == DataInterfaces.DataValidationResult.DataValidationResultType.ERROR)
                        {
                            errorCount++;
                        }
                        else if (ValidatorResults[i].Type == DataInterfaces.DataValidationResult.DataValidationResultType.WARNING)
                        {
                            warningCount++;
                        }
                        else if (ValidatorResults[i].Type == DataInterfaces.DataValidationResult.DataValidationResultType.INFO)
                        {
                            infoCount++;
                        }
                    }

                    SetStrings();

                    // The second pass builds a two-column grid per result. The auto-width column
                    // holds a label styled by the resource named in the result's Drawing, and the
                    // star column holds the wrapping message. Tag stores the index into
                    // ValidatorResults. FindResource throws if a style or brush key is not found.
                    for (int i = 0; i < ValidatorResults.Length; i++)
                    {
                        TextBlock tbMessage = new TextBlock() { Tag = i, Margin = new Thickness(8, 4, 4, 4), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, FontFamily = this.FontFamily, FontSize = this.FontSize, Foreground = (Brush)FindResource("Qualenia.LightGray.Foreground"), TextWrapping = TextWrapping.Wrap, Text = ValidatorResults[i].Message };
                        tbMessage.SetValue(Grid.ColumnProperty, 1);
                        Label lDrawing = new Label() { Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right, FontFamily = this.FontFamily, FontSize = this.FontSize, Foreground = (Brush)FindResource("Qualenia.LightGray.Foreground"), Style = (Style)FindResource(ValidatorResults[i].Drawing) };
                        lDrawing.SetValue(Grid.ColumnProperty, 0);
                        Grid g = new Grid();
                        ColumnDefinition c1 = new ColumnDefinition();
                        ColumnDefinition c2 = new ColumnDefinition();
                        c1.Width = new GridLength(1, GridUnitType.Auto);
                        c2.Width = new GridLength(1, GridUnitType.Star);
                        g.ColumnDefinitions.Add(c1);
                        g.ColumnDefinitions.Add(c2);
                        g.Children.Add(lDrawing);
                        g.Children.Add(tbMessage);
                        // Rows are added to the panel of their type in array order. A result of
                        // any other type builds a row that is never shown.
                        switch (ValidatorResults[i].Type)
                        {
                            case DataInterfaces.DataValidationResult.DataValidationResultType.ERROR:
                                PART_ContentError.Children.Add(g);
                                break;
                            case DataInterfaces.DataValidationResult.DataValidationResultType.WARNING:
                                PART_ContentWarning.Children.Add(g);
                                break;
                            case DataInterfaces.DataValidationResult.DataValidationResultType.INFO:
                                PART_ContentInfo.Children.Add(g);
                                break;
                            default:
                                break;
                        }
                    }

                    // Selects the first tab that has entries, checking errors, then warnings, then
                    // infos; this relies on those tabs being at indexes 0, 1 and 2. With no
                    // entries at all, the selection is left as it was.
                    if (PART_TabControl != null)
                    {
                        if (errorCount > 0)
                        {
                            PART_TabControl.SelectedIndex = 0;
                        }
                        else if (warningCount > 0)
                        {
                            PART_TabControl.SelectedIndex = 1;
                        }
                        else if (infoCount > 0)
                        {
                            PART_TabControl.SelectedIndex = 2;
                        }
                    }
                }
            }
        }
    }
}
