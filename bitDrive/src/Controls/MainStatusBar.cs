/*
 * A status bar that shows either a single OK label or a group of info, warning and error
 * indicators with their counts, plus an optional updates icon, all taken from named template
 * parts. The three count properties and UpdatesAvailable redraw on change through DrawControl.
 * OnApplyTemplate finds the parts, turns a mouse-up on each clickable part into one of the public
 * Label…Clicked events, and draws once. Text, BatteryVoltage, DeviceTemperature and the
 * progress-bar properties have no change callbacks, and this class never reads them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Controls
{
	class MainStatusBar : Control
	{
		/// <summary>
		/// Each event is raised with the clicked template part as sender, not the status bar, and
		/// fires for a release of any mouse button.
		/// </summary>
		public event EventHandler LabelOkClicked;
		public event EventHandler LabelInfoClicked;
		public event EventHandler LabelWarningClicked;
		public event EventHandler LabelErrorClicked;
		public event EventHandler LabelUpdateClicked;

        /// <summary>
        /// The default must be the uint literal 0u; WPF rejects a default whose type does not match
        /// the registered type, which a plain int 0 would not.
        /// </summary>
        public static readonly DependencyProperty NumberInfoProperty = DependencyProperty.Register("NumberInfo", typeof(uint), typeof(MainStatusBar),
			new PropertyMetadata(0u, new PropertyChangedCallback(OnNumberInfoChange)));
		public uint NumberInfo
		{
			get { return (uint)GetValue(NumberInfoProperty); }
			set { SetValue(NumberInfoProperty, value); }
		}

		static void OnNumberInfoChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as MainStatusBar).DrawControl();
		}

		public static readonly DependencyProperty NumberWarningsProperty = DependencyProperty.Register("NumberWarnings", typeof(uint), typeof(MainStatusBar),
			new PropertyMetadata(0u, new PropertyChangedCallback(OnNumberWarningsChange)));
		public uint NumberWarnings
		{
			get { return (uint)GetValue(NumberWarningsProperty); }
			set { SetValue(NumberWarningsProperty, value); }
		}

		static void OnNumberWarningsChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as MainStatusBar).DrawControl();
		}

		public static readonly DependencyProperty NumberErrorsProperty = DependencyProperty.Register("NumberErrors", typeof(uint), typeof(MainStatusBar),
			new PropertyMetadata(0u, new PropertyChangedCallback(OnNumberErrorsChange)));
		public uint NumberErrors
		{
			get { return (uint)GetValue(NumberErrorsProperty); }
			set { SetValue(NumberErrorsProperty, value); }
		}

		static void OnNumberErrorsChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as MainStatusBar).DrawControl();
		}

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MainStatusBar),
			new PropertyMetadata(""));
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// "---" is the value shown until a reading is assigned; DeviceTemperature below uses the
		/// same default.
		/// </summary>
		public static readonly DependencyProperty BatteryVoltageProperty = DependencyProperty.Register("BatteryVoltage", typeof(string), typeof(MainStatusBar),
			new PropertyMetadata("---"));
		public string BatteryVoltage
		{
			get { return (string)GetValue(BatteryVoltageProperty); }
			set { SetValue(BatteryVoltageProperty, value); }
		}

		public static readonly DependencyProperty DeviceTemperatureProperty = DependencyProperty.Register("DeviceTemperature", typeof(string), typeof(MainStatusBar),
			new PropertyMetadata("---"));
		public string DeviceTemperature
		{
			get { return (string)GetValue(DeviceTemperatureProperty); }
			set { SetValue(DeviceTemperatureProperty, value); }
		}

		/// <summary>
		/// No range is enforced here; the value is stored as given.
		/// </summary>
		public static readonly DependencyProperty ProgressBarPercentageProperty = DependencyProperty.Register("ProgressBarPercentage", typeof(double), typeof(MainStatusBar),
			new FrameworkPropertyMetadata(0.0));
		public double ProgressBarPercentage
		{
			get { return (double)GetValue(ProgressBarPercentageProperty); }
			set { SetValue(ProgressBarPercentageProperty, value); }
		}

		public static readonly DependencyProperty ProgressBarVisibilityProperty = DependencyProperty.Register("ProgressBarVisibility", typeof(Visibility), typeof(MainStatusBar),
			new FrameworkPropertyMetadata(Visibility.Collapsed));
		public Visibility ProgressBarVisibility
		{
			get { return (Visibility)GetValue(ProgressBarVisibilityProperty); }
			set { SetValue(ProgressBarVisibilityProperty, value); }
		}

		public static readonly DependencyProperty IsProgressBarIndeterminateProperty = DependencyProperty.Register("IsProgressBarIndeterminate", typeof(bool), typeof(MainStatusBar),
			new FrameworkPropertyMetadata(false));
		public bool IsProgressBarIndeterminate
		{
			get { return (bool)GetValue(IsProgressBarIndeterminateProperty); }
			set { SetValue(IsProgressBarIndeterminateProperty, value); }
		}

        public static readonly DependencyProperty UpdatesAvailableProperty = DependencyProperty.Register("UpdatesAvailable", typeof(bool), typeof(MainStatusBar),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnUpdatesAvailableChange)));
        public bool UpdatesAvailable
        {
            get { return (bool)GetValue(UpdatesAvailableProperty); }
            set { SetValue(UpdatesAvailableProperty, value); }
        }

        static void OnUpdatesAvailableChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MainStatusBar).DrawControl();
        }

        /// <summary>
        /// All part fields stay null until OnApplyTemplate; before that, DrawControl returns
        /// without doing anything.
        /// </summary>
        Label PART_LabelStateOk = null;

        StackPanel PART_ContentStatusNoOk = null;

        StackPanel PART_StateInfo = null;
        StackPanel PART_StateWarning = null;
        StackPanel PART_StateError = null;
        Label PART_IconUpdates = null;

        Label PART_NumberStateInfo = null;
        Label PART_NumberStateWarning = null;
        Label PART_NumberStateError = null;

        public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

            PART_LabelStateOk = Template.FindName("PART_LabelStateOk", this) as Label;
            if (PART_LabelStateOk != null)
			{
				// PreviewMouseUp is the tunnelling event, so it reaches this handler before any
				// child control inside the part can handle the click.
				PART_LabelStateOk.PreviewMouseUp += (ls, le) => LabelOkClicked?.Invoke(ls, le);
			}

            PART_ContentStatusNoOk = Template.FindName("PART_ContentStatusNoOk", this) as StackPanel;

            PART_StateInfo = Template.FindName("PART_StateInfo", this) as StackPanel;
            if (PART_StateInfo != null)
			{
				PART_StateInfo.PreviewMouseUp += (ls, le) => LabelInfoClicked?.Invoke(ls, le);
			}

            PART_StateWarning = Template.FindName("PART_StateWarning", this) as StackPanel;
            if (PART_StateWarning != null)
			{
				PART_StateWarning.PreviewMouseUp += (ls, le) => LabelWarningClicked?.Invoke(ls, le);
			}

            PART_StateError = Template.FindName("PART_StateError", this) as StackPanel;
            if (PART_StateError != null)
			{
				PART_StateError.PreviewMouseUp += (ls, le) => LabelErrorClicked?.Invoke(ls, le);
			}

            PART_IconUpdates = Template.FindName("PART_IconUpdates", this) as Label;
            if (PART_IconUpdates != null)
			{
                PART_IconUpdates.PreviewMouseUp += (ls, le) => LabelUpdateClicked?.Invoke(ls, le); 
			}

            PART_NumberStateInfo = Template.FindName("PART_NumberStateInfo", this) as Label;
            PART_NumberStateWarning = Template.FindName("PART_NumberStateWarning", this) as Label;
            PART_NumberStateError = Template.FindName("PART_NumberStateError", this) as Label;

			DrawControl();
		}

		void DrawControl()
		{
            // These five parts are required; if any one is missing, nothing is drawn, including
            // the count labels and the updates icon, which are optional on their own.
            if (PART_LabelStateOk == null || PART_ContentStatusNoOk == null ||
                PART_StateInfo == null || PART_StateWarning == null || PART_StateError == null)
            {
                return;
            }

            // Each indicator group is visible only while its own count is above zero, so a bar
            // with 0 info, 2 warnings and 1 error shows only the warning and error groups.
            if (NumberInfo > 0)
			{
                PART_StateInfo.Visibility = Visibility.Visible;
			}
			else
			{
                PART_StateInfo.Visibility = Visibility.Collapsed;
			}

            if (NumberWarnings > 0)
			{
                PART_StateWarning.Visibility = Visibility.Visible;
			}
			else
			{
                PART_StateWarning.Visibility = Visibility.Collapsed;
			}

            if (NumberErrors > 0)
			{
                PART_StateError.Visibility = Visibility.Visible;
			}
			else
			{
                PART_StateError.Visibility = Visibility.Collapsed;
			}
			
			// Counts are written as plain numbers, for example 3 becomes "3"; a missing count
			// label is skipped while the rest of the drawing continues.
			if (PART_NumberStateInfo != null)
			{
				PART_NumberStateInfo.Content = NumberInfo.ToString();
			}
			if (PART_NumberStateWarning != null)
			{
				PART_NumberStateWarning.Content = NumberWarnings.ToString();
			}
			if (PART_NumberStateError != null)
			{
				PART_NumberStateError.Content = NumberErrors.ToString();
			}

			// The OK label and the non-OK group are never visible together: counts 0, 0, 0 show
			// OK, while counts 0, 2, 0 hide OK and show the group.
			if (NumberInfo > 0 || NumberWarnings > 0 || NumberErrors > 0)
			{
                PART_LabelStateOk.Visibility = Visibility.Collapsed;
                PART_ContentStatusNoOk.Visibility = Visibility.Visible;
			}
			else
			{
                PART_LabelStateOk.Visibility = Visibility.Visible;
                PART_ContentStatusNoOk.Visibility = Visibility.Collapsed;
			}

            if (PART_IconUpdates != null)
            {
                // Hidden when UpdatesAvailable is false, and never drawn at all when the template
                // has no PART_IconUpdates.
                if (this.UpdatesAvailable == true)
                {
                    PART_IconUpdates.Visibility = Visibility.Visible;
                }
                else
                {
                    PART_IconUpdates.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Returns the updates icon part, or null before the template is applied or when the
        /// template has no such part.
        /// </summary>
        public Control GetStatusBar_IconUpdates_Control()
        {
            return (PART_IconUpdates != null ? PART_IconUpdates : null);
        }
    }
}
