/*
 * Wizard page where the user enters a distance for each output channel. Each distance is stored as
 * a time of flight in the delay table of the current memory and is shown in centimetres or inches.
 * LoadPage sets up the shared wizard buttons and then rebuilds the content grid: a hint row, a
 * unit selector row, and one row per shown output holding a numeric box, a unit label and
 * loudspeaker type and position text. Each edit converts the distance to millimetres and then to
 * seconds, recomputes sample delays through DelayHelper and turns red every box whose delay is not
 * allowable. Next asks for confirmation if any delay is not allowable, then copies the current
 * memory's delays into the other enabled memories before moving on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Culture;
using DataModels;
using Extensions;
using Controls;

namespace Controls.Wizard.CompleteSetup
{
  public partial class CompleteSetup_P08_OutputDistance : UserControl, IWizardPage, ILanguage
  {
    /// <summary>
    /// Backing field for LanguagePack; setting it through the property also refreshes the title.
    /// </summary>
    ILanguagePack languagePack = null;
    /// <summary>
    /// Outputs minus disabled channels and bridge partner channels, built by
    /// CreateOutputChannelsFilteredList during LoadPage. Plotting and editing do nothing while it
    /// is null, and it is passed to every DelayHelper call as the channel set.
    /// </summary>
    List<COutputChannel> outputChannelsFilteredList = null;

    public static readonly DependencyProperty WizardProperty =
      DependencyProperty.Register("Wizard", typeof(IWizard), typeof(CompleteSetup_P08_OutputDistance), new PropertyMetadata(null));

    public static readonly DependencyProperty TitleProperty =
          DependencyProperty.Register("Title", typeof(string), typeof(CompleteSetup_P08_OutputDistance), new PropertyMetadata(String.Empty));

    public static readonly DependencyProperty OutputsProperty =
          DependencyProperty.Register("Outputs", typeof(COutputChannel[]), typeof(CompleteSetup_P08_OutputDistance),
            new FrameworkPropertyMetadata(null));
    
    /// <summary>
    /// Indexed as [memory key - 1, output key - 1] when reading and editing the current memory.
    /// </summary>
    public static readonly DependencyProperty DelaysProperty =
          DependencyProperty.Register("Delays", typeof(CDelay[,]), typeof(CompleteSetup_P08_OutputDistance),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty MemoriesProperty =
          DependencyProperty.Register("Memories", typeof(CMemory[]), typeof(CompleteSetup_P08_OutputDistance),
            new FrameworkPropertyMetadata(null));
    
    /// <summary>
    /// One-based key of the memory being edited; the page subtracts 1 from it to index the first
    /// dimension of Delays.
    /// </summary>
    public static readonly DependencyProperty CurrentMemoryProperty =
          DependencyProperty.Register("CurrentMemory", typeof(byte), typeof(CompleteSetup_P08_OutputDistance),
            new FrameworkPropertyMetadata(null));
    
    /// <summary>
    /// Shared unit setting; each change runs InitThisPageUoM, which resets this page's own unit to
    /// match.
    /// </summary>
    public static readonly DependencyProperty IsUnitOfMeasureInInchProperty =
          DependencyProperty.Register("IsUnitOfMeasureInInch", typeof(bool), typeof(CompleteSetup_P08_OutputDistance),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(InitThisPageUoM)));

    /// <summary>
    /// Unit shown on this page, switched by the radio buttons. The page never writes it back to
    /// IsUnitOfMeasureInInch.
    /// </summary>
    public static readonly DependencyProperty ThisPageUnitOfMeasureIsInchProperty =
          DependencyProperty.Register("ThisPageUnitOfMeasureIsInch", typeof(bool), typeof(CompleteSetup_P08_OutputDistance),
            new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Device frequency code, turned into hertz by CDevice.GetSamplingFrequencyHz before every
    /// delay computation.
    /// </summary>
    public static readonly DependencyProperty SamplingFrequencyProperty =
          DependencyProperty.Register("SamplingFrequency", typeof(byte), typeof(CompleteSetup_P08_OutputDistance),
            new FrameworkPropertyMetadata());

    /// <summary>
    /// Used only to look up each output's channel position for the parameters column.
    /// </summary>
    public static readonly DependencyProperty GroupsProperty =
          DependencyProperty.Register("Groups", typeof(CGroup[]), typeof(CompleteSetup_P08_OutputDistance),
            new FrameworkPropertyMetadata(null));

    public IWizard Wizard
    {
      get { return (IWizard)GetValue(WizardProperty); }
      set { SetValue(WizardProperty, value); }
    }
    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }
    public ILanguagePack LanguagePack
    {
      get { return languagePack; }
      // Title text depends on the language pack, so it is refreshed on every assignment.
      set
      {
        languagePack = value;
        SetStrings();
      }
    }

    public COutputChannel[] Outputs
    {
      get { return (COutputChannel[])GetValue(OutputsProperty) ; }
      set { SetValue(OutputsProperty, value); }
    }

    public CDelay[,] Delays
    {
      get { return (CDelay[,])GetValue(DelaysProperty); }
      set { SetValue(DelaysProperty, value); }
    }

    public CMemory[] Memories
    {
      get { return (CMemory[])GetValue(MemoriesProperty); }
      set { SetValue(MemoriesProperty, value); }
    }

    public Byte CurrentMemory
    {
      get { return (Byte)GetValue(CurrentMemoryProperty); }
      set { SetValue(CurrentMemoryProperty, value); }
    }

    public bool IsUnitOfMeasureInInch
    {
      get { return (bool)GetValue(IsUnitOfMeasureInInchProperty); }
      set { SetValue(IsUnitOfMeasureInInchProperty, value); }
    }

    /// <summary>
    /// Copies the shared unit into the page-local one, so a later change of the shared setting
    /// overrides whatever the user picked on this page.
    /// </summary>
    private static void InitThisPageUoM(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as CompleteSetup_P08_OutputDistance).ThisPageUnitOfMeasureIsInch = (d as CompleteSetup_P08_OutputDistance).IsUnitOfMeasureInInch;
    }

    public bool ThisPageUnitOfMeasureIsInch
    {
      get { return (bool)GetValue(ThisPageUnitOfMeasureIsInchProperty); }
      set { SetValue(ThisPageUnitOfMeasureIsInchProperty, value); }
    }

    public byte SamplingFrequency
    {
      get { return (byte)GetValue(SamplingFrequencyProperty); }
      set { SetValue(SamplingFrequencyProperty, value); }
    }

    public CGroup[] Groups
    {
      get { return (CGroup[])GetValue(GroupsProperty); }
      set { SetValue(GroupsProperty, value); }
    }


    public CompleteSetup_P08_OutputDistance()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Does nothing until a language pack is set; the title comes from key "8.0".
    /// </summary>
    private void SetStrings()
    {
      if (LanguagePack == null)
        return;
      Title = CultureManager.GetString(LanguagePack, "8.0");
    }
    /// <summary>
    /// Called when the wizard shows this page. It wires the four shared wizard buttons and then
    /// builds the whole content grid. It always returns 0.
    /// </summary>
    public Int32 LoadPage()
    {
      // Predicate that accepts anything, so the Next, Back and Cancel commands are always
      // executable.
      Func<object, bool> isTrue = (x) => true;
      // Next button
      Wizard.Button1.Text = CultureManager.GetString(LanguagePack, "BTN_next");
      Wizard.Button1.IsVisible = true;
      Wizard.Button1.IsEnabled = true;
      Wizard.Button1.Command = new RelayCommand((x) => isTrue(x), (p) => { DoNext(); });
      // Previous button
      Wizard.Button2.Text = CultureManager.GetString(LanguagePack, "BTN_back");
      Wizard.Button2.IsVisible = true;
      Wizard.Button2.IsEnabled = true;
      Wizard.Button2.Command = new RelayCommand((x) => isTrue(x), (p) => { DoBack(); });
      // This page has no third action, so that button is blanked, hidden, disabled and given no
      // command.
      Wizard.Button3.Text = String.Empty;
      Wizard.Button3.IsVisible = false;
      Wizard.Button3.IsEnabled = false;
      Wizard.Button3.Command = null;
      // Cancel button
      Wizard.Button4.Text = CultureManager.GetString(LanguagePack, "BTN_cancel");
      Wizard.Button4.IsVisible = true;
      Wizard.Button4.IsEnabled = true;
      Wizard.Button4.Command = new RelayCommand((x) => isTrue(x), (p) => { DoCancel(); });

      // Order matters here. The grid is cleared first, and the hint and unit rows take rows 0 and
      // 1. The filtered list must be built before PlotOutputs, which draws nothing while it is
      // null.
      SetGrid();
      WriteMessage_UoMRadioButtons();
      CreateOutputChannelsFilteredList();
      PlotOutputs();
      
      return (0);
    }

    /// <summary>
    /// If CheckAllDelays returns false (the user declined), the page stays open and nothing is
    /// copied.
    /// </summary>
    private void DoNext()
    {
      if (CheckAllDelays())
      {
        // Runs only after all delays are allowable or the user has accepted the ones that are not.
        CopyDelaysToAllMemories();
        Wizard.GoToNextPage();
      }
    }
    private void DoBack()
    {
      Wizard.GoToPreviousPage();
    }
    private void DoCancel()
    {
      Wizard.Cancel();
    }
    
    /// <summary>
    /// Empties the grid and sets four columns: channel name, distance box, unit label, and
    /// parameters. The parameters column is star-sized and takes the remaining width. Every rebuild
    /// starts here.
    /// </summary>
    private void SetGrid()
    {
      if (this.ContentGrid == null)
        return;
      this.ContentGrid.RowDefinitions.Clear();
      this.ContentGrid.ColumnDefinitions.Clear();
      this.ContentGrid.Children.Clear();

      this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
      this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
      this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
    }
    /// <summary>
    /// Adds row 0 with the wrapped hint text spanning all four columns, and row 1 with a labelled
    /// pair of cm and in radio buttons. Both are skipped when Outputs is null.
    /// </summary>
    private void WriteMessage_UoMRadioButtons()
    {
      if (this.ContentGrid == null)
        return;
      if (this.Outputs == null)
        return;

      TextBlock OutputHintCaption = new TextBlock()
      {
        Text = CultureManager.GetString(LanguagePack, "8.1"),
        Margin = new Thickness(4, 4, 4, 12),
        VerticalAlignment = VerticalAlignment.Top,
        HorizontalAlignment = HorizontalAlignment.Left,
        Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
        TextWrapping = TextWrapping.Wrap
      };
      this.ContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      Grid.SetRow(OutputHintCaption, 0);
      Grid.SetColumn(OutputHintCaption, 0);
      Grid.SetColumnSpan(OutputHintCaption, 4);
      this.ContentGrid.Children.Add(OutputHintCaption);

      StackPanel UoMStackPanel = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 4, 4, 12) };

      TextBlock RadioButtonsLabel = new TextBlock()
      {
        Text = CultureManager.GetString(LanguagePack, "8.2.0"),
        Margin = new Thickness(0, 0, 12, 0),
        VerticalAlignment = VerticalAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Right,
        Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
        TextWrapping = TextWrapping.NoWrap
      };
      UoMStackPanel.Children.Add(RadioButtonsLabel);

      var UoMGrid = new Grid();
      UoMGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      UoMGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

      RadioButton rbtn_cm = new RadioButton()
      {
        Tag = "cm",
        Width = 60,
        Height = 30,
        Content = CultureManager.GetString(LanguagePack, "8.2.1"),
        GroupName = "wiz_UoM_RadioButtons",
        VerticalAlignment = VerticalAlignment.Center,
        VerticalContentAlignment = VerticalAlignment.Center,
        Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
        Background = Brushes.Transparent,
        Style = (Style)this.TryFindResource("Qualenia.LightRadioButtonStyle")
      };
      Grid.SetRow(rbtn_cm, 0);
      Grid.SetColumn(rbtn_cm, 0);
      UoMGrid.Children.Add(rbtn_cm);

      RadioButton rbtn_in = new RadioButton()
      {
        Tag = "in",
        Width = 60,
        Height = 30,
        Content = CultureManager.GetString(LanguagePack, "8.2.2"),
        GroupName = "wiz_UoM_RadioButtons",
        VerticalAlignment = VerticalAlignment.Center,
        VerticalContentAlignment = VerticalAlignment.Center,
        Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
        Background = Brushes.Transparent,
        Style = (Style)this.TryFindResource("Qualenia.LightRadioButtonStyle")
      };
      Grid.SetRow(rbtn_in, 0);
      Grid.SetColumn(rbtn_in, 1);
      UoMGrid.Children.Add(rbtn_in);

      UoMStackPanel.Children.Add(UoMGrid);

      // The initial selection is set before the Checked handlers are attached, so showing the
      // current unit does not trigger a rebuild.
      if (ThisPageUnitOfMeasureIsInch)
        rbtn_in.IsChecked = true;
      else
        rbtn_cm.IsChecked = true;

      rbtn_cm.Checked += new RoutedEventHandler(UoMRadioButton_Checked);
      rbtn_in.Checked += new RoutedEventHandler(UoMRadioButton_Checked);

      this.ContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      Grid.SetRow(UoMStackPanel, 1);
      Grid.SetColumn(UoMStackPanel, 0);
      Grid.SetColumnSpan(UoMStackPanel, 4);
      this.ContentGrid.Children.Add(UoMStackPanel);
    }
    /// <summary>
    /// Tag "cm" selects centimetres and any other tag selects inches. The grid is then fully
    /// rebuilt, because the unit changes every box's value and label. The filtered list is reused,
    /// not rebuilt.
    /// </summary>
    private void UoMRadioButton_Checked(object sender, RoutedEventArgs e)
    {
      if (sender is RadioButton)
      {
        if ((String)((RadioButton)sender).Tag == "cm")
          ThisPageUnitOfMeasureIsInch = false;
        else
          ThisPageUnitOfMeasureIsInch = true;
        SetGrid();
        WriteMessage_UoMRadioButtons();
        PlotOutputs();
      }
    }
    /// <summary>
    /// Adds one grid row per enabled output that is not the partner of a bridged output. Each row
    /// shows the name, an editable distance converted from the stored time of flight, the unit, and
    /// type and position text. Each box's colour reflects whether its delay is allowable.
    /// </summary>
    private void PlotOutputs()
    {
      if ((this.Outputs != null) && (this.ContentGrid != null) && (outputChannelsFilteredList != null))
      {
        // Rows 0 and 1 hold the hint and the unit selector. Row is incremented before use and row
        // - 1 is the current channel's row, so the first channel lands in row 2.
        int row = 2;

        // For every disabled output, zeroes the time of flight, sample delay and correction in the
        // current memory. This happens only when Delays exists and a memory is selected.
        if ((this.Delays != null) && (this.CurrentMemory != 0))
        {
          for (int i = 0; i < this.Outputs.Length; i++)
            if (this.Outputs[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED)
            {
              this.Delays[this.CurrentMemory - 1, this.Outputs[i].Key - 1].TimeOfFlight = 0;
              this.Delays[this.CurrentMemory - 1, this.Outputs[i].Key - 1].DelayInSamples = 0;
              this.Delays[this.CurrentMemory - 1, this.Outputs[i].Key - 1].DelayCorrection = 0;
            }
        }

        // Key of the farthest channel in the filtered list. Sec2Mm of its time of flight is the
        // reference passed to CheckDelay for every row.
        var farestOutptu = DelayHelper.GetFarestOutptuChannel(Delays, outputChannelsFilteredList.ToArray(), CurrentMemory);
        var farestToF_ms = SoundSpeedHelper.Sec2Mm(Delays[CurrentMemory - 1, farestOutptu - 1].TimeOfFlight);

        // Disabled and always-disabled outputs get no row.
        for (int i = 0; i < this.Outputs.Length; i++)
          if (this.Outputs[i].IsEnabled != COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED 
            && this.Outputs[i].IsEnabled != COutputChannel.OUTPUTCHANNEL_DISABLED)
          {
            string textToDisplay = null;
            var isRouted = false;

            // A bridged output with bridge on gets the "8.4" text after its tag, and one with
            // bridge off shows just its tag. If BridgeConfiguration is nonzero but Bridge is
            // neither value, the label is left empty.
            if ((this.Outputs[i].BridgeConfiguration != 0) && (this.Outputs[i].Bridge == COutputChannel.BRIDGE_ON))
              textToDisplay = this.Outputs[i].Tag + "  ( " + CultureManager.GetString(LanguagePack, "8.4") + " )";
            else if ((this.Outputs[i].BridgeConfiguration != 0) && (this.Outputs[i].Bridge == COutputChannel.BRIDGE_OFF))
              textToDisplay = this.Outputs[i].Tag;
            else if ((this.Outputs[i].BridgeConfiguration == 0))
            {
              // An unbridged output is skipped when another output names its key in
              // BridgeConfiguration with bridge on. No row definition is added for it, because the
              // row is created only after this decision.
              foreach (var item in Outputs)
                if ((item.BridgeConfiguration == Outputs[i].Key) && (item.Bridge == COutputChannel.BRIDGE_ON))
                {
                  isRouted = true;
                  break;
                }
              if (isRouted)
                continue;
              textToDisplay = this.Outputs[i].Tag;
            }

            this.ContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            row++;

            // The name label's Tag is the array index i, while the distance box below is tagged
            // with the output key.
            var lblOutputChannelName = new TextBlock()
            {
              Tag = i,
              Text = textToDisplay,
              Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
              VerticalAlignment = VerticalAlignment.Center,
              Margin = new Thickness(8, 4, 4, 4),
              TextWrapping = TextWrapping.NoWrap,
              TextTrimming = TextTrimming.CharacterEllipsis

            };
            Grid.SetRow(lblOutputChannelName, row - 1);
            Grid.SetColumn(lblOutputChannelName, 0);
            this.ContentGrid.Children.Add(lblOutputChannelName);


            // Tag holds the output key, which OnDistanceTextValueChanged casts back to byte to
            // find the channel. Minimum 0 blocks negative distances in the box.
            var txtOutputDistance = new NumericTextBox()
            {
              Tag = this.Outputs[i].Key,
              Margin = new Thickness(8, 4, 4, 4),
              Padding = new Thickness(2, 4, 2, 4),
              Width = 70,
              VerticalAlignment = VerticalAlignment.Center,
              HorizontalAlignment = HorizontalAlignment.Center,
              VerticalContentAlignment = VerticalAlignment.Center,
              HorizontalContentAlignment = HorizontalAlignment.Center,
              IsLogarithmic = false,
              Minimum = 0,
              Style = (Style)this.FindResource("Qualenia.NumericTextBoxStyle")
            };
            Grid.SetRow(txtOutputDistance, row - 1);
            Grid.SetColumn(txtOutputDistance, 1);
            this.ContentGrid.Children.Add(txtOutputDistance);

            string uomText = " ";
            // Stored seconds become millimetres through Sec2Mm, then inches or centimetres. For
            // example, 1500 mm is shown as 150.0 with the "8.2.1" unit label.
            if (ThisPageUnitOfMeasureIsInch)
            {
              txtOutputDistance.DecimalPlaces = 1;
              txtOutputDistance.Value = UnitOfMeasureHelper.Mm2In(SoundSpeedHelper.Sec2Mm(Delays[CurrentMemory - 1, Outputs[i].Key - 1].TimeOfFlight));
              uomText = CultureManager.GetString(LanguagePack, "8.2.2");
            }
            else
            {
              txtOutputDistance.DecimalPlaces = 1;
              txtOutputDistance.Value = UnitOfMeasureHelper.Mm2Cm(SoundSpeedHelper.Sec2Mm(Delays[CurrentMemory - 1, Outputs[i].Key - 1].TimeOfFlight));
              uomText = CultureManager.GetString(LanguagePack, "8.2.1");
            }
            // The box text stays the normal colour when CheckDelay accepts this output's delay
            // against the farthest channel, and turns red otherwise.
            if (DelayHelper.CheckDelay(Delays, Outputs[i], CurrentMemory, farestToF_ms, CDevice.GetSamplingFrequencyHz(SamplingFrequency)))
              txtOutputDistance.Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");
            else
              txtOutputDistance.Foreground = Brushes.Red;
            // Attached after Value is set, so filling in the stored distance does not run the edit
            // handler.
            txtOutputDistance.ValueChanged += OnDistanceTextValueChanged;

            var lblUoM = new TextBlock
            {
              Margin = new Thickness(4),
              VerticalAlignment = VerticalAlignment.Center,
              HorizontalAlignment = HorizontalAlignment.Left,
              Text = uomText,
              Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground")
            };
            Grid.SetRow(lblUoM, row - 1);
            Grid.SetColumn(lblUoM, 2);
            this.ContentGrid.Children.Add(lblUoM);


            // Type and position names come back empty when undefined or Unknown, and that decides
            // how the parentheses are placed below.
            var loudspeakerType = Extensions.COutputChannelExtension.GetOutputLoudspeakerType(Outputs[i]);
            string loudspeakerTypeText = this.TryToSetLoudspeakerTypeText(loudspeakerType);

            var channelPosition = Extensions.COutputChannelExtension.GetOutputChannelPosition(Outputs[i], Groups);
            string channelPositionText = this.TryToSetChannelPositionText(channelPosition);

            // With type T and position P the text reads "( T , P )". With only one of them it
            // reads "( T )" or "( P )", and with neither it is empty.
            if ((loudspeakerTypeText != String.Empty) && (channelPositionText != String.Empty))
            {
              loudspeakerTypeText = "( " + loudspeakerTypeText + " ,";
              channelPositionText = " " + channelPositionText + " )";
            }
            else if ((loudspeakerTypeText != String.Empty) && (channelPositionText == String.Empty))
              loudspeakerTypeText = "( " + loudspeakerTypeText + " )";
            else if ((loudspeakerTypeText == String.Empty) && (channelPositionText != String.Empty))
              channelPositionText = "( " + channelPositionText + " )";
            var lblChannelParameters = new TextBlock()
            {
              Tag = i,
              Text = loudspeakerTypeText + channelPositionText,
              Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
              VerticalAlignment = VerticalAlignment.Center,
              Margin = new Thickness(12, 4, 4, 4)

            };
            Grid.SetRow(lblChannelParameters, row - 1);
            Grid.SetColumn(lblChannelParameters, 3);
            this.ContentGrid.Children.Add(lblChannelParameters);
          }
      }
    }
    /// <summary>
    /// Handles an edit in one distance box. It stores the new time of flight in the current memory,
    /// recomputes delays for all filtered channels and recolours every box.
    /// </summary>
    private void OnDistanceTextValueChanged(object sender, double value)
    {
      if ((Outputs == null)
        || (outputChannelsFilteredList == null)
        || (Delays == null))
        return;

      if (sender is NumericTextBox)
      {
        NumericTextBox txtBx = (NumericTextBox)sender;
        // Looks up the filtered entry whose key equals the box's Tag. A key of 0 or one beyond
        // Outputs.Length ends the handler, since it could not index Delays.
        var outputChannelKey = outputChannelsFilteredList.Find(o => o.Key == (byte)txtBx.Tag).Key;
        if (outputChannelKey <= 0 || outputChannelKey > Outputs.Length)
          return;
        // Converts the entry to millimetres: inches through In2Mm, centimetres times 10 (for
        // example, 150 cm becomes 1500 mm).
        double newUitOfMeasure_ms = 0;
        if (ThisPageUnitOfMeasureIsInch)
          newUitOfMeasure_ms = UnitOfMeasureHelper.In2Mm(value);
        else
          newUitOfMeasure_ms = value * 10;

        // An out-of-range value is not stored. Instead the box is reset from the stored time of
        // flight, with the handler detached so the reset does not run this method again.
        if (newUitOfMeasure_ms < 0 || newUitOfMeasure_ms > float.MaxValue)
        {
          txtBx.ValueChanged -= OnDistanceTextValueChanged;
          if (ThisPageUnitOfMeasureIsInch)
            txtBx.Value = Math.Round(UnitOfMeasureHelper.Mm2In(SoundSpeedHelper.Sec2Mm(Delays[CurrentMemory - 1, outputChannelKey - 1].TimeOfFlight)), 1);
          else
            txtBx.Value = Math.Round(SoundSpeedHelper.Sec2Mm(Delays[CurrentMemory - 1, outputChannelKey - 1].TimeOfFlight) / 10);
          txtBx.ValueChanged += OnDistanceTextValueChanged;
          return;
        }
        else
        {
          // Millimetres are converted to seconds and rounded to six decimals before being stored
          // as a float.
          Delays[CurrentMemory - 1, outputChannelKey - 1].TimeOfFlight = (float)Math.Round(SoundSpeedHelper.Mm2Sec(newUitOfMeasure_ms), 6);
          // Sample delays are recomputed for every filtered channel of the current memory, not
          // just the edited one, which is why every box is recoloured below.
          DelayHelper.TimeFlight2Delays(Delays, outputChannelsFilteredList.ToArray(), CurrentMemory, CDevice.GetSamplingFrequencyHz(SamplingFrequency));

          // Lazy depth-first walk of the grid's visual tree. Each First call below walks it again.
          var textBxs = FindVisualChildren<NumericTextBox>(ContentGrid);
          bool[] checkDelays;
          // checkDelays runs parallel to the filtered list, so index i of the array and of the
          // list refer to the same channel.
          DelayHelper.AreDelaysAllowable(Delays, outputChannelsFilteredList.ToArray(), CurrentMemory, CDevice.GetSamplingFrequencyHz(SamplingFrequency), out checkDelays);
          for (int i = 0; i < outputChannelsFilteredList.Count; i++)
          {
            if (checkDelays[i])
            {
              // First throws when no box carries that key, for example a filtered channel that got
              // no row. The empty catch skips that channel.
              try
              {
                textBxs.First(o => ((byte)o.Tag) == outputChannelsFilteredList[i].Key).Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");
              }
              catch { }
            }
            else
            {
              try
              {
                textBxs.First(o => ((byte)o.Tag) == outputChannelsFilteredList[i].Key).Foreground = Brushes.Red;
              }
              catch { }
            }
          }
        }
      } // End if sender is NumericTextBox
    }
    
    /// <summary>
    /// Builds the filtered list fresh, in Outputs order. It drops disabled and always-disabled
    /// outputs, plus any output whose key is named as BridgeConfiguration by an enabled output
    /// whose Bridge equals 1.
    /// </summary>
    private void CreateOutputChannelsFilteredList() //Deletes bridge configurations, not present and not enabled outputs
    {
      if (Outputs != null)
      {
        List<Byte> deleteChannelsList = new List<Byte>();
        foreach (var item in Outputs)
        {
          if (item.IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED || item.IsEnabled == COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
            deleteChannelsList.Add(item.Key);
          else if ((item.BridgeConfiguration != 0) && (item.Bridge == 1))
            deleteChannelsList.Add(item.BridgeConfiguration);
        }

        outputChannelsFilteredList = new List<COutputChannel>();
        foreach (var item in Outputs)
          if (!deleteChannelsList.Contains(item.Key))
            outputChannelsFilteredList.Add(item);
      }
    }
    /// <summary>
    /// Returns true when DelayHelper reports every filtered channel's delay allowable for the
    /// current memory. Otherwise it shows a Yes/No dialog ("8.3" message, "80.0" title) and returns
    /// true only if the user answers Yes.
    /// </summary>
    private bool CheckAllDelays()
    {
      // Do not tollerate any delay setting which is not allowed
      bool[] isAllowableDelays;
      DelayHelper.AreDelaysAllowable(this.Delays, outputChannelsFilteredList.ToArray(), this.CurrentMemory, CDevice.GetSamplingFrequencyHz(SamplingFrequency), out isAllowableDelays);

      bool isAllTrue = true;
      // A single false entry is enough to require the user's confirmation.
      foreach (var item in isAllowableDelays)
        if (!item)
        {
          isAllTrue = false;
          break;
        }

      if (isAllTrue)
        return true;

      if (DialogMessageBox.Show(CultureManager.GetString(LanguagePack, "8.3"), CultureManager.GetString(LanguagePack, "80.0"), 
        CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, 
        DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this)) == DialogBase.DialogBaseResult.Yes)
        return true;
      else
        return false;
    }
    /// <summary>
    /// Copies the current memory's delay entries into every other memory that is not disabled or
    /// always disabled, for all outputs except always-disabled ones. Nothing is copied when any
    /// input is missing or no memory is selected.
    /// </summary>
    private void CopyDelaysToAllMemories()
    {
      // Memories are compared by Key but addressed by array position in Delays, and outputs are
      // addressed by array position rather than Key - 1.
      if ((this.CurrentMemory != 0)
        && (this.Memories != null)
        && (this.Outputs != null)
        && (this.Delays != null))
        for (Int32 memoryIndex = 0; memoryIndex < this.Memories.Length; memoryIndex++)
          if ((this.Memories[memoryIndex].Key != this.CurrentMemory)
            && (this.Memories[memoryIndex].IsEnabled != CMemory.MEMORY_DISABLED)
            && (this.Memories[memoryIndex].IsEnabled != CMemory.MEMORY_ALWAYS_DISABLED))
            for (Int32 outputIndex = 0; outputIndex < this.Outputs.Length; outputIndex++)
              if (this.Outputs[outputIndex].IsEnabled != COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                this.Delays[this.CurrentMemory - 1, outputIndex].CopyTo(this.Delays[memoryIndex, outputIndex]);
    }

    /// <summary>
    /// Recursively yields every descendant of type T, each parent before its own descendants. A
    /// matching element's descendants are searched too.
    /// </summary>
    private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
    {
      if (depObj != null)
      {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
          DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
          if (child != null && child is T)
          {
            yield return (T)child;
          }

          foreach (T childOfChild in FindVisualChildren<T>(child))
          {
            yield return childOfChild;
          }
        }
      }
    }

    /// <summary>
    /// Returns the enum member's name, or an empty string when the value is undefined or is
    /// Unknown.
    /// </summary>
    private string TryToSetLoudspeakerTypeText(OutputLoudspeakerType loudspeakerType)
    {
      var loudspeakerTypeText = string.Empty;
      if (Enum.IsDefined(typeof(OutputLoudspeakerType), loudspeakerType))
      {
        loudspeakerTypeText = Enum.GetName(typeof(OutputLoudspeakerType), loudspeakerType);
        if (loudspeakerTypeText == OutputLoudspeakerType.Unknown.ToString())
          loudspeakerTypeText = string.Empty;
      }
      return loudspeakerTypeText;
    }
    /// <summary>
    /// Returns the position's enum name, or an empty string when the value is undefined or is
    /// Unknown, so the parameters column can leave it out.
    /// </summary>
    private string TryToSetChannelPositionText(OutputChannelPosition channelPosition)
    {
      var channelPositionText = string.Empty;
      if (Enum.IsDefined(typeof(OutputChannelPosition), channelPosition))
      {
        channelPositionText = Enum.GetName(typeof(OutputChannelPosition), channelPosition);
        if (channelPositionText == OutputChannelPosition.Unknown.ToString())
          channelPositionText = string.Empty;
      }
      return channelPositionText;
    }

  }
}
