namespace Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Implements a tooltip.
    /// </summary>
    public static class ToolTipBox
    {
        /// <summary>
        /// Show the tooltip dialog box.
        /// </summary>
        /// <param name="text"> The text for the tooltip. </param>
        public static void Show(string text)
        {
            // Wrapping keeps long text inside the dialog's 240 width instead of widening it.
            var textBlock = new TextBlock
            {
                Text = text,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 5, 0),
                TextWrapping = TextWrapping.Wrap,
                SnapsToDevicePixels = true,
            };

            // Horizontal scrolling is disabled so the text wraps. Vertical scrolling appears when
            // the content is taller than the space the dialog gives it, up to its 320 maximum
            // height.
            ToolTipBox.Show(new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = textBlock,
            });
        }

        /// <summary>
        /// Show the tooltip dialog box with the contents provided.
        /// </summary>
        /// <param name="content"> The content for the tooltip. </param>
        public static void Show(FrameworkElement content)
        {
            // Every call creates a separate dialog with no visible buttons.
            var dialog = new DialogBase
            {
                MaxWidth = 240,
                MaxHeight = 320,
                Autosize = DialogBase.AutosizeType.AutosizeBoth,
                IsToolTip = true,
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.None,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DialogContent = content,
            };
            dialog.Show();
        }
    }
}
