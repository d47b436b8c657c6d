/*
 * Builds and shows modal message dialogs on top of DialogBase through four static Show overloads,
 * which differ in the content they build and the buttons they configure. Each overload creates its
 * WPF elements in code and hands them to a new DialogBase as DialogContent, together with owner,
 * title, size and button settings. It then copies the dialog's Foreground onto its message text
 * blocks, calls ShowDialog and returns the DialogResult read once ShowDialog returns. Calls share
 * no state. The checklist overload also reports the user's choices back through the elements array
 * it was given, using two-way bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Controls
{
    /// <summary>
    /// Derives from Control but declares no instance members; it is used only through its static
    /// Show methods.
    /// </summary>
    public class DialogMessageBox : Control
    {
        /// <summary>
        /// Plain message dialog with the button set chosen by dialogBaseButtons; unlike the next
        /// overload it does not copy the owner's font size, set button texts or set button
        /// position.
        /// </summary>
        public static DialogBase.DialogBaseResult Show(string message, string title, DialogBase.DialogBaseVisibleButtons dialogBaseButtons, Window owner)
        {
            TextBlock messageTextBlock = new TextBlock()
                {
                    Text = message,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(5, 0, 5, 0),
                    TextWrapping = TextWrapping.Wrap
                };

            // Disabling horizontal scrolling makes the viewer measure the TextBlock at its own
            // width, so long text wraps; the vertical bar shows only when the wrapped text is
            // taller than the viewport.
            ScrollViewer scrollViewer = new ScrollViewer()
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = messageTextBlock
            };

            DialogBase db = new DialogBase()
            {
                Owner = owner,
                Width = 320,
                Height = 240,
                Autosize = DialogBase.AutosizeType.None,
                Title = title,
                IsToolTip = false,
                DialogBaseButtons = dialogBaseButtons,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                DialogContent = scrollViewer
            };

            // A one-time copy of the dialog's brush as it is at this point, not a binding, so a
            // later change to db.Foreground is not followed by the message.
            messageTextBlock.Foreground = db.Foreground;
            
            db.ShowDialog();

            // The result is read from the dialog instance only after ShowDialog has returned.
            return db.DialogResult;
        }

        /// <summary>
        /// Same layout as the plain dialog, but also passes buttonsString as DialogBaseButtonsText
        /// and sets where the buttons sit; how the strings map onto buttons is up to DialogBase.
        /// </summary>
        public static DialogBase.DialogBaseResult Show(string message, string title, string[] buttonsString, DialogBase.DialogBaseVisibleButtons dialogBaseButtons,
            DialogBase.DialogBaseButtonsPosition buttonsPosition, Window owner)
        {
            TextBlock messageTextBlock = new TextBlock()
            {
                Text = message,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 5, 0),
                TextWrapping = TextWrapping.Wrap
            };

            // With a null owner the TextBlock keeps its own font size; otherwise the owner's
            // FontSize at this moment is copied once.
            if (owner != null)
            {
                messageTextBlock.FontSize = owner.FontSize;
            }

            ScrollViewer scrollViewer = new ScrollViewer()
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = messageTextBlock
            };

            DialogBase db = new DialogBase()
            {
                Owner = owner,
                Width = 320,
                Height = 240,
                Autosize = DialogBase.AutosizeType.None,
                Title = title,
                IsToolTip = false,
                DialogBaseButtons = dialogBaseButtons,
                DialogBaseButtonsText = buttonsString,
                DialogButtonsPosition = buttonsPosition,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                DialogContent = scrollViewer
            };

            messageTextBlock.Foreground = db.Foreground;

            db.ShowDialog();

            return db.DialogResult;
        }

        /// <summary>
        /// Checklist dialog with message1 on top, one checkbox row per element and message2 below.
        /// Each checkbox is bound two-way to its element's IsSelected, so the caller reads the
        /// user's selections from the same elements array after the call. Unlike the other
        /// overloads, the content is not wrapped in a ScrollViewer.
        /// </summary>
        public static DialogBase.DialogBaseResult Show(string title, string message1, CopyElement[] elements, Brush foreground, string message2, DialogBase.DialogBaseVisibleButtons dialogBaseButtons,
            DialogBase.DialogBaseButtonsPosition buttonsPosition, Window owner)
        {
            Grid contentGrid = new Grid() { Margin = new Thickness(5, 5, 5, 0) };

            //GUI
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            TextBlock tbFirstMessage = new TextBlock()
            {
                Text = message1,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetRow(tbFirstMessage, 0);
            Grid.SetColumn(tbFirstMessage, 0);
            contentGrid.Children.Add(tbFirstMessage);
            // A null or empty array adds no checkbox rows.
            if (elements != null)
                for (int i = 0; i < elements.Length; i++)
                {
                    contentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    StackPanel sp = new StackPanel()
                    {
                        Orientation = System.Windows.Controls.Orientation.Horizontal,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 8, 0, 0)
                    };
                    // Tag holds the element's index; nothing in this method reads it.
                    CheckBox cb = new CheckBox() { Tag = i, VerticalAlignment = VerticalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
                    Binding bindingCB = new Binding("IsSelected")
                    {
                        Mode = BindingMode.TwoWay
                    };
                    // Setting DataContext to the element itself makes the IsSelected path resolve
                    // on that element, so toggling the box writes straight back into the caller's
                    // array.
                    cb.DataContext = elements[i];
                    cb.SetBinding(CheckBox.IsCheckedProperty, bindingCB);
                    // Element labels use the foreground parameter, while the two message texts
                    // later take db.Foreground.
                    TextBlock tb = new TextBlock() {Tag=i, Text = elements[i].Text, Foreground = foreground, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4,0,0,0)};
                    // Clicking the label flips the checkbox, and the binding then updates the
                    // element; the lambda captures this iteration's cb. If IsChecked is null,
                    // negating the bool? gives null, so the state stays unchanged.
                    tb.MouseUp += (ls, le) =>
                    {
                        cb.IsChecked=!cb.IsChecked;
                    };
                    sp.Children.Add(cb);
                    sp.Children.Add(tb);
                    // Offset by one because row 0 holds message1; for example, three elements fill
                    // rows 1 to 3.
                    Grid.SetRow(sp, i + 1);
                    Grid.SetColumn(sp, 0);
                    contentGrid.Children.Add(sp);
                }
            contentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            TextBlock tbSecondMessage = new TextBlock()
            {
                Text = message2,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin=new Thickness(0, 10, 0, 0)
            };
            // Goes into the row added just above: with three elements that is row 4, and with null
            // elements it is row 1.
            Grid.SetRow(tbSecondMessage, elements != null ? elements.Length + 1 : 1);
            Grid.SetColumn(tbSecondMessage, 0);
            contentGrid.Children.Add(tbSecondMessage);

            DialogBase db = new DialogBase()
            {
                Owner = owner,
                Width = 320,
                Height = 240,
                Autosize = DialogBase.AutosizeType.None,
                Title = title,
                IsToolTip = false,
                DialogBaseButtons = dialogBaseButtons,
                DialogButtonsPosition = buttonsPosition,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                DialogContent = contentGrid,
            };

            tbFirstMessage.Foreground = db.Foreground;
            tbSecondMessage.Foreground = db.Foreground;

            db.ShowDialog();

            return db.DialogResult;
        }

        /// <summary>
        /// Dialog with up to four custom-labelled buttons. The number of strings decides which
        /// buttons appear, and each string labels the button at the same position. The window is
        /// 500 wide instead of 320.
        /// </summary>
        public static DialogBase.DialogBaseResult Show(string message, string title, string[] customButtonsText,
            DialogBase.DialogBaseButtonsPosition buttonsPosition, Window owner)
        {
            DialogBase.DialogBaseVisibleButtons visibleButtons = DialogBase.DialogBaseVisibleButtons.Custom1;

            // Lengths 1 to 4 select the matching button set; any other length, including 0 or more
            // than 4, falls through and keeps Custom1. A null array throws NullReferenceException
            // here.
            switch (customButtonsText.Length)
            {
                case 1:
                    visibleButtons = DialogBase.DialogBaseVisibleButtons.Custom1;
                    break;
                case 2:
                    visibleButtons = DialogBase.DialogBaseVisibleButtons.Custom1_2;
                    break;
                case 3:
                    visibleButtons = DialogBase.DialogBaseVisibleButtons.Custom1_2_3;
                    break;
                case 4:
                    visibleButtons = DialogBase.DialogBaseVisibleButtons.Custom1_2_3_4;
                    break;
            }

            TextBlock messageTextBlock = new TextBlock()
            {
                Text = message,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 5, 0),
                TextWrapping = TextWrapping.Wrap
            };

            ScrollViewer scrollViewer = new ScrollViewer()
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = messageTextBlock
            };

            DialogBase db = new DialogBase()
            {
                Owner = owner,
                Width = 500,
                Height = 240,
                Autosize = DialogBase.AutosizeType.None,
                Title = title,
                IsToolTip = false,
                DialogBaseButtons = visibleButtons,
                DialogButtonsPosition = buttonsPosition,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                DialogContent = scrollViewer
            };

            // Entries past the fourth match no case and are ignored; for example, two strings set
            // CustomButton1Text and CustomButton2Text and leave buttons 3 and 4 unlabelled by this
            // code.
            for (int i = 0; i < customButtonsText.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        db.CustomButton1Text = customButtonsText[i];
                        break;
                    case 1:
                        db.CustomButton2Text = customButtonsText[i];
                        break;
                    case 2:
                        db.CustomButton3Text = customButtonsText[i];
                        break;
                    case 3:
                        db.CustomButton4Text = customButtonsText[i];
                        break;
                }
            }

            messageTextBlock.Foreground = db.Foreground;

            db.ShowDialog();

            return db.DialogResult;
        }

    }
}
