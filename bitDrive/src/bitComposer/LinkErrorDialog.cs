using System.Windows;
using System.Windows.Controls;
using Culture;

namespace bitComposer
{
    /// <summary>
    /// Shown by the main window when the device no longer answers. ReturnValue tells which way the
    /// user chose: 1 save the configuration (and restart), 2 find the device again and download
    /// from it, 3 find it again and upload to it, 4 restart; 0 when the dialog is closed otherwise.
    /// </summary>
    public class LinkErrorDialog : Window
    {
        public ILanguagePack LanguagePack { get; set; }

        public int ReturnValue { get; private set; }

        public LinkErrorDialog()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            Loaded += (sender, e) => CreateLayout();
        }

        /// <summary>
        /// Built once LanguagePack has been set by the caller's initializer.
        /// </summary>
        private void CreateLayout()
        {
            Title = CultureManager.GetString(LanguagePack, "1.3.0");
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            for (int choice = 1; choice <= 4; choice++)
            {
                int value = choice;
                Button button = new Button { Content = CultureManager.GetString(LanguagePack, "1.3.4." + value), Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
                button.Click += (sender, e) => { ReturnValue = value; Close(); };
                buttons.Children.Add(button);
            }
            StackPanel content = new StackPanel { Margin = new Thickness(12) };
            content.Children.Add(new TextBlock { Text = CultureManager.GetString(LanguagePack, "1.3.4"), TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(4, 4, 4, 12) });
            content.Children.Add(buttons);
            Content = content;
        }
    }
}
