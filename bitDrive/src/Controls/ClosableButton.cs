/*
 * A WPF button whose template contains an inner close button named PART_Close. A click on the
 * outer button raises OnClick, and a click on the close part raises OnClose. Both handlers are
 * attached in OnApplyTemplate, so neither event fires before the template is applied. After the
 * close part has been clicked once, the outer button no longer raises OnClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Controls
{
	public class ClosableButton : Button
	{
		public static readonly DependencyProperty AutoProperty = DependencyProperty.Register(
			"Auto", 
			typeof(bool),
			typeof(ClosableButton),
			new FrameworkPropertyMetadata(false));

		public bool Auto
		{
			get => (bool)GetValue(AutoProperty);
			set => SetValue(AutoProperty, value);
		}

		public event EventHandler OnClick;
		public event EventHandler OnClose;
		protected Button PART_CloseButton;

		static ClosableButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ClosableButton),
				new FrameworkPropertyMetadata(typeof(ClosableButton)));
		}

		public ClosableButton() : base()
		{
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this.Click += ClosableButton_Click;

			// The template must contain a Button named PART_Close. The direct cast and the handler
			// on the next line both depend on it.
			PART_CloseButton = (Button)Template.FindName("PART_Close", this);
			PART_CloseButton.Click += PART_CloseButton_Click;
		}

		private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
		{
			// The inner Click bubbles up to the outer button. Marking it handled keeps a close
			// click from also raising OnClick.
			e.Handled = true;
			this.Click -= ClosableButton_Click;

			OnClose?.Invoke(this, new EventArgs());
		}

		private void ClosableButton_Click(object sender, RoutedEventArgs e)
		{
			OnClick?.Invoke(this, new EventArgs());
		}
	}
}
