using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Controls
{
    /// <summary>
    /// A small borderless window holding a text, placed with its tail corner on a target control
    /// (the main window's update icon). A click closes it.
    /// </summary>
    public class Balloon : Window
    {
        public enum TailPosition
        {
            RightBottom
        }

        private readonly Control target;
        private readonly TailPosition tailPosition;

        public Balloon(Control target, string text, TailPosition tailPosition)
        {
            this.target = target;
            this.tailPosition = tailPosition;
            Owner = GetWindow(target);
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = new Border
            {
                Background = SystemColors.InfoBrush,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8),
                Child = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 300, Foreground = SystemColors.InfoTextBrush }
            };
            MouseLeftButtonUp += (sender, e) => Close();
            Loaded += (sender, e) => RefreshLocation();
        }

        /// <summary>
        /// Moves the balloon so its tail corner sits on the target again, after the owner has
        /// moved or changed size.
        /// </summary>
        public void RefreshLocation()
        {
            PresentationSource source = PresentationSource.FromVisual(target);
            if (source == null)
                return;

            // PointToScreen gives device pixels; Left and Top are device-independent units.
            Point corner = source.CompositionTarget.TransformFromDevice.Transform(target.PointToScreen(new Point(target.ActualWidth / 2, 0)));
            if (tailPosition == TailPosition.RightBottom)
            {
                Left = corner.X - ActualWidth;
                Top = corner.Y - ActualHeight;
            }
        }
    }
}
