/*
 * A templated panel that draws each destination CopyElement as a colored tile holding a checkbox
 * and a label. Each checkbox is bound two-way to its element's IsSelected, so callers read the
 * choices back from the same objects. DrawControl rebuilds every tile when SourceCopy or
 * DestinationsCopy is set or the template is applied. It does nothing until
 * PART_ContentDestinations exists. SourceCopy is only checked for null here; the tiles come from
 * DestinationsCopy alone.
 */
using Culture;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Controls
{
	public class CopyPanel : Control, ILanguage
	{
		public static readonly DependencyProperty SourceCopyProperty = DependencyProperty.Register(
								"SourceCopy",
								typeof(CopyElement),
								typeof(CopyPanel),
								new FrameworkPropertyMetadata(OnSourceCopyChanged));
		public CopyElement SourceCopy
		{
			get => (CopyElement)GetValue(SourceCopyProperty);
			set => SetValue(SourceCopyProperty, value);
		}
		/// <summary>
		/// Every change redraws, and a change to null leaves the panel empty.
		/// </summary>
		private static void OnSourceCopyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CopyPanel sender = d as CopyPanel;
			sender.DrawControl();
		}

		private CopyElement[] destinationsCopy = null;
		/// <summary>
		/// This is a plain property. Replacing the array rebuilds the tiles, but changing elements
		/// inside it does not; IsSelected changes still flow through the bindings.
		/// </summary>
		public  CopyElement[] DestinationsCopy
		{
			get => destinationsCopy;
			set
			{
				destinationsCopy = value;
				DrawControl();
			}
		}

		public static readonly DependencyProperty TitleDestinationProperty = DependencyProperty.Register(
								"TitleDestination",
								typeof(string),
								typeof(CopyPanel),
								new FrameworkPropertyMetadata());
		public string TitleDestination
		{
			get => (string)GetValue(TitleDestinationProperty);
			private set => SetValue(TitleDestinationProperty, value);
		}


		public static readonly DependencyProperty TitleSourceProperty = DependencyProperty.Register(
								"TitleSource",
								typeof(string),
								typeof(CopyPanel));
		public string TitleSource
		{
			get => (string)GetValue(TitleSourceProperty);
			private set => SetValue(TitleSourceProperty, value);
		}

		private ILanguagePack languagePack;
		public ILanguagePack LanguagePack
		{
			get => languagePack;
			set
			{
				languagePack = value;
				SetStrings();
			}
		}

		private WrapPanel PART_ContentDestinations;

		public CopyPanel() : base()
		{
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			PART_ContentDestinations = Template.FindName("PART_ContentDestinations", this) as WrapPanel;
			DrawControl();
		}

		private void SetStrings()
		{
			if (LanguagePack == null)
				return;

			TitleSource = CultureManager.GetString(LanguagePack, "14.1");
			TitleDestination = CultureManager.GetString(LanguagePack, "14.2");
		}

		/// <summary>
		/// Children are cleared before the null checks, so old tiles disappear when the source or
		/// the destinations are cleared.
		/// </summary>
		private void DrawControl()
		{
			if (PART_ContentDestinations == null)
				return;

			PART_ContentDestinations.Children.Clear();
			if (SourceCopy == null || DestinationsCopy == null)
				return;

			for (int i = 0; i < DestinationsCopy.Length; i++)
			{
				// The element's Paint value colors both the border and the label. FindResource
				// throws if the background resource is missing, while the checkbox style below
				// uses TryFindResource and falls back to the default style.
				Border border = new Border
				{
					BorderThickness = new Thickness(1),
					BorderBrush = DataModels.PaintHelper.PaintToSolidBrush(DestinationsCopy[i].Paint),
					Background = (Brush)FindResource("Qualenia.Panels.Background"),
					Margin = new Thickness(4, 4, 4, 4)
				};

				StackPanel stack = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					VerticalAlignment = VerticalAlignment.Center
				};

				CheckBox check_button = new CheckBox
				{
					Tag = i,
					VerticalAlignment = VerticalAlignment.Center,
					VerticalContentAlignment = VerticalAlignment.Center,
					Height = 18,
					Width = 18,
					Margin = new Thickness(4, 4, 4, 4),
					Style = (Style)TryFindResource("Qualenia.CheckBoxStyle")
				};

				// The path resolves against the DataContext set next. TwoWay writes checkbox
				// clicks into IsSelected, and CopyElement's PropertyChanged pushes code-side
				// changes back to the checkbox.
				Binding is_check_binding = new Binding("IsSelected")
				{
					Mode = BindingMode.TwoWay
				};
				check_button.DataContext = DestinationsCopy[i];
				check_button.SetBinding(CheckBox.IsCheckedProperty, is_check_binding);

				TextBlock label = new TextBlock
				{
					Tag = i,
					Text = DestinationsCopy[i].Text,
					Foreground = DataModels.PaintHelper.PaintToSolidBrush(DestinationsCopy[i].Paint),
					FontFamily = FontFamily,
					FontSize = FontSize,
					Background = Brushes.Transparent,
					VerticalAlignment = VerticalAlignment.Center,
					Margin = new Thickness(2, 2, 2, 2),
					Padding = new Thickness(2, 2, 2, 2)
				};
				// Clicking the label toggles its own checkbox, because check_button is declared
				// inside the loop and each lambda captures a separate one. The toggle reaches
				// IsSelected through the binding.
				label.MouseUp += new System.Windows.Input.MouseButtonEventHandler((object ls, System.Windows.Input.MouseButtonEventArgs le) =>
				{
					check_button.IsChecked = !check_button.IsChecked;

				});

				stack.Children.Add(check_button);
				stack.Children.Add(label);
				border.Child = stack;
				PART_ContentDestinations.Children.Add(border);
			}
		}
	}

	/// <summary>
	/// This is a bindable item for CopyPanel; each setter raises PropertyChanged only when the
	/// value actually changes.
	/// </summary>
	public class CopyElement : INotifyPropertyChanged
	{
		/// <summary>
		/// Tag defaults to an empty string. CopyPanel does not read it and tags its controls with
		/// the loop index instead.
		/// </summary>
		private object tag = "";
		public object Tag
		{
			get => tag;
			set => SetField(ref tag, value);
		}

		private string text = "";
		public string Text
		{
			get => text;
			set => SetField(ref text, value);
		}

		/// <summary>
		/// This packed color value is turned into brushes by PaintHelper.
		/// </summary>
		private uint paint;
		public uint Paint
		{
			get => paint;
			set => SetField(ref paint, value);
		}

		private bool isSelected;
		public bool IsSelected
		{
			get => isSelected;
			set => SetField(ref isSelected, value);
		}

		public CopyElement(object tag, string text, uint paint, bool isSelected)
		{
			this.Tag = tag;
			this.Text = text;
			this.Paint = paint;
			this.IsSelected = isSelected;
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Equal values, by the default comparer, return false and raise nothing. CallerMemberName
		/// fills in the property name, so the Text setter raises "Text".
		/// </summary>
		protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName]  string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			this.OnPropertyChanged(propertyName);

			return true;
		}
		/// <summary>
		/// This compares values the same way as SetField but raises no PropertyChanged, so bound
		/// controls do not see the change.
		/// </summary>
		protected bool SetFieldNoEvent<T>(ref T field, T value)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;

			return true;
		}

		#endregion
	}
}
