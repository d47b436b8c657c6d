/*
 * Hosts caller-supplied content in a WPF window with a configurable row of standard and custom
 * buttons, and turns each button press or matching key into a DialogBaseResult value, an optional
 * event and a call to Close. Setting DialogBaseButtons changes button visibility at once. Custom
 * button texts and the help button are applied only when DrawControl runs, which happens when
 * DialogContent is set and when the template is applied. IsToolTip chooses between a borderless
 * window placed at the mouse pointer and closed as soon as it loses activation, and a normal
 * resizable window. On Loaded, Win32 style bits are edited to drop caption buttons, and Autosize
 * decides whether the window copies its owner's position and size or grows to its own measured
 * content.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace Controls
{
    public partial class DialogBase : Window
    {
        #region Dll Interop

        /// <summary>
        /// Reads a 32-bit window attribute; with GWL_STYLE it returns the current style bits, which
        /// Window_Loaded masks and writes back.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]

        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Writes a 32-bit window attribute; Window_Loaded uses it to store the reduced style mask
        /// and ignores its return value.
        /// </summary>
        [DllImport("user32.dll")]

        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Fills a RECT with the window's outer bounds in screen pixels and returns false on
        /// failure, which Window_Loaded handles by falling back to the screen origin.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]

        static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);

        /// <summary>
        /// Sequential layout keeps the four ints in the Win32 RECT order, so GetWindowRect can
        /// write straight into this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]

        public struct RECT
        {

            public int Left;        // x position of upper-left corner  

            public int Top;         // y position of upper-left corner  

            public int Right;       // x position of lower-right corner  

            public int Bottom;      // y position of lower-right corner  

        }

        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to address the window style word.
        /// </summary>
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Style bits for the system menu and the maximize and minimize boxes; Window_Loaded clears
        /// them with AND NOT, so every other style bit keeps its value.
        /// </summary>
        private const int WS_SYSMENU = 0x80000;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        #endregion Dll Interop

        #region Private Variables
        /// <summary>
        /// Starts as Ok, but only the DialogBaseButtons setter changes button visibility, so until
        /// it is assigned the buttons keep whatever visibility the XAML gives them; Window_Loaded
        /// and Window_KeyDown read this value either way.
        /// </summary>
        private DialogBaseVisibleButtons dialogBaseButtons = DialogBaseVisibleButtons.Ok;
        /// <summary>
        /// Only recorded here; PART_CommandsGrid keeps its XAML alignment until the
        /// DialogButtonsPosition setter runs.
        /// </summary>
        private DialogBaseButtonsPosition dialogButtonsPosition = DialogBaseButtonsPosition.Right;
        /// <summary>
        /// Null until DialogBaseButtonsText is assigned, so its getter returns null on a fresh
        /// dialog.
        /// </summary>
        private string[] dialogBaseButtonsText;
        /// <summary>
        /// While these stay empty, DrawControl leaves the custom buttons' existing content
        /// untouched.
        /// </summary>
        private string customButton1Text = string.Empty;
        private string customButton2Text = string.Empty;
        private string customButton3Text = string.Empty;
        private string customButton4Text = string.Empty;
        /// <summary>
        /// Read in OnApplyTemplate, OnDeactivated and Window_Loaded, so it has to be set before the
        /// window is shown to change style and placement.
        /// </summary>
        private bool isToolTip = false;
        private bool helpButton = false;
        /// <summary>
        /// Read only in Window_Loaded, so changing it after the window has loaded has no layout
        /// effect.
        /// </summary>
        private AutosizeType autosize = AutosizeType.None;

        /// <summary>
        /// Set by the Closing handler and checked in OnDeactivated, so the deactivation that comes
        /// with closing does not start another close request.
        /// </summary>
        private bool isClosing = false;
        #endregion Private Variables

        #region Public Variables

        /// <summary>
        /// Assigning content also runs DrawControl, so custom button texts and the HelpButton flag
        /// set beforehand are applied at this point.
        /// </summary>
        public FrameworkElement DialogContent
        {
            get
            {
                // Explicit cast: a null child returns null, while a child that is not a
                // FrameworkElement throws InvalidCastException.
                return (FrameworkElement)PART_Content.Child;
            }
            set
            {
                PART_Content.Child = value;

                DrawControl();
            }
        }

        /// <summary>
        /// Define type of buttons to show in the dialog
        /// </summary>
        public DialogBaseVisibleButtons DialogBaseButtons
        {
            get
            {
                return dialogBaseButtons;
            }
            // Each case sets all nine buttons explicitly, so the result never depends on the
            // previous choice; a value outside the enum matches no case and leaves every button as
            // it was. Custom buttons made visible here get their text only on the next DrawControl
            // call.
            set
            {
                dialogBaseButtons = value;

                switch (dialogBaseButtons)
                {
                    // None hides every button; when IsToolTip is false it also makes Window_Loaded
                    // keep the system menu, so the caption close button remains.
                    case DialogBaseVisibleButtons.None:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;

                            break;
                        }
                    case DialogBaseVisibleButtons.Ok:
                        {
                            PART_OkButton.Visibility = Visibility.Visible;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.Cancel:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Visible;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;

                            break;
                        }
                    case DialogBaseVisibleButtons.Yes:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Visible;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.No:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Visible;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.Close:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Visible;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.OkCancel:
                        {
                            PART_OkButton.Visibility = Visibility.Visible;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Visible;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.OkClose:
                        {
                            PART_OkButton.Visibility = Visibility.Visible;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Visible;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.CancelClose:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Visible;
                            PART_CloseButton.Visibility = Visibility.Visible;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.YesNo:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Visible;
                            PART_NoButton.Visibility = Visibility.Visible;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.YesCancel:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Visible;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Visible;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.NoCancel:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Visible;
                            PART_CancelButton.Visibility = Visibility.Visible;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.OkCancelClose:
                        {
                            PART_OkButton.Visibility = Visibility.Visible;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Visible;
                            PART_CloseButton.Visibility = Visibility.Visible;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.YesNoCancel:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Visible;
                            PART_NoButton.Visibility = Visibility.Visible;
                            PART_CancelButton.Visibility = Visibility.Visible;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Collapsed;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    // The custom sets are cumulative: Custom1_2_3 shows buttons 1, 2 and 3, which
                    // matches the digit keys accepted in Window_KeyDown.
                    case DialogBaseVisibleButtons.Custom1:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Visible;
                            PART_Custom2.Visibility = Visibility.Collapsed;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.Custom1_2:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Visible;
                            PART_Custom2.Visibility = Visibility.Visible;
                            PART_Custom3.Visibility = Visibility.Collapsed;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.Custom1_2_3:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Visible;
                            PART_Custom2.Visibility = Visibility.Visible;
                            PART_Custom3.Visibility = Visibility.Visible;
                            PART_Custom4.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case DialogBaseVisibleButtons.Custom1_2_3_4:
                        {
                            PART_OkButton.Visibility = Visibility.Collapsed;
                            PART_YesButton.Visibility = Visibility.Collapsed;
                            PART_NoButton.Visibility = Visibility.Collapsed;
                            PART_CancelButton.Visibility = Visibility.Collapsed;
                            PART_CloseButton.Visibility = Visibility.Collapsed;

                            PART_Custom1.Visibility = Visibility.Visible;
                            PART_Custom2.Visibility = Visibility.Visible;
                            PART_Custom3.Visibility = Visibility.Visible;
                            PART_Custom4.Visibility = Visibility.Visible;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Define position of buttons
        /// </summary>
        public DialogBaseButtonsPosition DialogButtonsPosition
        {
            get
            {
                return dialogButtonsPosition;
            }
            // Only the alignment of PART_CommandsGrid changes; Stretch makes the grid span the
            // available width instead of sizing to its buttons.
            set
            {
                dialogButtonsPosition = value;

                switch (dialogButtonsPosition)
                {
                    case DialogBaseButtonsPosition.Center:
                        {
                            PART_CommandsGrid.HorizontalAlignment = HorizontalAlignment.Center;
                            break;
                        }
                    case DialogBaseButtonsPosition.Left:
                        {
                            PART_CommandsGrid.HorizontalAlignment = HorizontalAlignment.Left;
                            break;
                        }
                    case DialogBaseButtonsPosition.Right:
                        {
                            PART_CommandsGrid.HorizontalAlignment = HorizontalAlignment.Right;
                            break;
                        }
                    case DialogBaseButtonsPosition.Stretch:
                        {
                            PART_CommandsGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Get or set the array of buttons text. Can be empty.
        /// </summary>
        public string[] DialogBaseButtonsText
        {
            get
            {
                return dialogBaseButtonsText;
            }
            set
            {
                // A null array is stored and then throws NullReferenceException at the Length
                // check below.
                dialogBaseButtonsText = value;

                // Only an array of exactly five entries is applied, in the order Ok, Yes, No,
                // Cancel, Close; an array of any other length is stored but changes no button.
                if (dialogBaseButtonsText.Length == 5)
                {
                    // A null or empty entry keeps that button's current content, so { "",
                    // "Accept", "", "", "" } relabels only the Yes button.
                    if (!string.IsNullOrEmpty(dialogBaseButtonsText[0]))
                    {
                        PART_OkButton.Content = dialogBaseButtonsText[0];
                        // The font size is copied from Owner only if Owner is set before this
                        // property; otherwise the button keeps its own size.
                        if (Owner != null) { PART_OkButton.FontSize = Owner.FontSize; }
                    }
                    if (!string.IsNullOrEmpty(dialogBaseButtonsText[1]))
                    {
                        PART_YesButton.Content = dialogBaseButtonsText[1];
                        if (Owner != null) { PART_YesButton.FontSize = Owner.FontSize; }
                    }
                    if (!string.IsNullOrEmpty(dialogBaseButtonsText[2]))
                    {
                        PART_NoButton.Content = dialogBaseButtonsText[2];
                        if (Owner != null) { PART_NoButton.FontSize = Owner.FontSize; }
                    }
                    if (!string.IsNullOrEmpty(dialogBaseButtonsText[3]))
                    {
                        PART_CancelButton.Content = dialogBaseButtonsText[3];
                        if (Owner != null) { PART_CancelButton.FontSize = Owner.FontSize; }
                    }
                    if (!string.IsNullOrEmpty(dialogBaseButtonsText[4]))
                    {
                        PART_CloseButton.Content = dialogBaseButtonsText[4];
                        if (Owner != null) { PART_CloseButton.FontSize = Owner.FontSize; }
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the text of the first custom button. Can be empty.
        /// </summary>
        public string CustomButton1Text
        {
            get
            {
                return customButton1Text;
            }
            set
            {
                customButton1Text = value;

                // InvalidateVisual only requests a re-render; the text reaches PART_Custom1 when
                // DrawControl next runs, so set it before DialogContent is assigned or the
                // template is applied.
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Get or set the text of the second custom button. Can be empty.
        /// </summary>
        public string CustomButton2Text
        {
            get
            {
                return customButton2Text;
            }
            set
            {
                customButton2Text = value;

                // Same timing as CustomButton1Text: PART_Custom2 receives the text from
                // DrawControl, not from this re-render request.
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Get or set the text of the third custom button. Can be empty.
        /// </summary>
        public string CustomButton3Text
        {
            get
            {
                return customButton3Text;
            }
            set
            {
                customButton3Text = value;

                // PART_Custom3 is updated by the next DrawControl call, and only if it is visible
                // then.
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Get or set the text of the fourth custom button. Can be empty.
        /// </summary>
        public string CustomButton4Text
        {
            get
            {
                return customButton4Text;
            }
            set
            {
                customButton4Text = value;

                // PART_Custom4 is updated by the next DrawControl call, and only if Custom1_2_3_4
                // has made it visible.
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Get or set if the dialog is a tooltip window.
        /// </summary>
        public bool IsToolTip
        {
            get
            {
                return isToolTip;
            }
            set
            {
                isToolTip = value;

                // A re-render does not re-run OnApplyTemplate, so a change made after the template
                // is applied does not alter window style or placement.
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Get or set if the dialog has a Help button.
        /// </summary>
        public bool HelpButton
        {
            get
            {
                return helpButton;
            }
            set
            {
                helpButton = value;

                // The help button's visibility is set only in DrawControl, so this value must be
                // in place before DialogContent is assigned or the template is applied.
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Get or set if the dialog has an automatic size relative to its own content or owner.
        /// </summary>
        public AutosizeType Autosize
        {
            get
            {
                return autosize;
            }
            set
            {
                autosize = value;

                // Nothing here recomputes the size; Window_Loaded reads the value once.
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Get or set the help subject.
        /// </summary>
        public Help.HelpId HelpId { get; set; }

        /// <summary>
        /// Get the result of the dialog.
        /// </summary>
        public DialogBaseResult DialogResult { get; set; }

        #endregion Public Variables

        #region Public Functions

        /// <summary>
        /// Create an instance of the class DialogBase
        /// </summary>
        public DialogBase()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The choice is made each time the template is applied: a tooltip gets no border or
            // resize grip and is moved next to the pointer, and anything else gets a normal
            // resizable bordered window.
            if (IsToolTip)
            {
                ResizeMode = ResizeMode.NoResize;
                WindowStyle = WindowStyle.None;

                MoveWindowToMousePosition();
            }
            else
            {
                ResizeMode = ResizeMode.CanResize;
                WindowStyle = WindowStyle.SingleBorderWindow;
            }

            // Runs last, so it uses the button visibilities and texts set before the template was
            // applied.
            DrawControl();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            // Tooltip dialogs close themselves when the user activates another window, reporting
            // DialogBaseResult.Close and raising CloseEvent; the isClosing check skips the
            // deactivation that follows a close already under way.
            if (!isClosing && IsToolTip)
            {
                CloseRequest();
            }
        }

        /// <summary>
        /// Puts the window's top-left corner at the pointer, or moves it to the left of or above
        /// the pointer when it would cross the right or bottom edge of the working area of the
        /// pointer's monitor.
        /// </summary>
        private void MoveWindowToMousePosition()
        {
            // The WinForms pointer position and screen working area are in device pixels, while
            // Left, Top, Width and Height are in device-independent units.
            Drawing.Point p = Forms.Control.MousePosition;
            Forms.Screen Monitor = Forms.Screen.FromPoint(p);

            Drawing.Size size = Monitor.WorkingArea.Size;
            Drawing.Point location = Monitor.WorkingArea.Location;

            // TransformFromDevice maps device pixels to device-independent units; at 150% scaling,
            // M11 and M22 are about 0.667.
            System.Windows.Media.Matrix trans = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            Point targetPoint = trans.Transform(new Point(p.X, p.Y));

            // Compares in device-independent units after scaling the working area's origin and
            // size. Example at 150%: pointer x 1800 on a working area at x 0 with width 1920 gives
            // targetPoint.X 1200; with Width 200, 1200 + 200 = 1400 exceeds 1280, so Left becomes
            // 1000. An unset Width is NaN, the comparison is false, and the window goes at the
            // pointer.
            if (targetPoint.X - location.X * trans.M11 + this.Width > size.Width * trans.M11)
            {
                this.Left = targetPoint.X - this.Width;
            }
            else
            {
                this.Left = targetPoint.X;
            }

            // Same test on the vertical axis with M22, placing the window above the pointer when
            // its bottom would pass the bottom of the working area.
            if (targetPoint.Y - location.Y * trans.M22 + this.Height > size.Height * trans.M22)
            {
                this.Top = targetPoint.Y - this.Height;
            }
            else
            {
                this.Top = targetPoint.Y;
            }
        }
        #endregion Public Functions

        #region Public Events

        /// <summary>
        /// Events raised when the corresponding button is pressed.
        /// </summary>
        public event EventHandler OkEvent;
        public event EventHandler YesEvent;
        public event EventHandler NoEvent;
        public event EventHandler CancelEvent;
        public event EventHandler CloseEvent;
        public event Help.HelpRequestEventHandler HelpEvent;

        #endregion Public Events

        #region Private Functions
        /// <summary>
        /// Custom results set DialogResult and close without raising any event, so callers learn
        /// which custom button was used only from DialogResult after closing.
        /// </summary>
        private void Custom1_Request()
        {
            DialogResult = DialogBaseResult.Custom1;
            Close();
        }

        private void Custom2_Request()
        {
            DialogResult = DialogBaseResult.Custom2;
            Close();
        }

        private void Custom3_Request()
        {
            DialogResult = DialogBaseResult.Custom3;
            Close();
        }

        private void Custom4_Request()
        {
            DialogResult = DialogBaseResult.Custom4;
            Close();
        }

        private void OkRequest()
        {
            // This assigns the class's own DialogResult property, which hides Window.DialogResult,
            // so the Window property is not set by any request method.
            DialogResult = DialogBaseResult.Ok;
            // The event fires before Close, so handlers see DialogResult already set and the
            // window still open.
            OkEvent?.Invoke(this, new EventArgs());
            Close();
        }

        private void YesRequest()
        {
            DialogResult = DialogBaseResult.Yes;
            YesEvent?.Invoke(this, new EventArgs());
            Close();
        }

        private void NoRequest()
        {
            DialogResult = DialogBaseResult.No;

            NoEvent?.Invoke(this, new EventArgs());
            Close();
        }

        private void CancelRequest()
        {
            DialogResult = DialogBaseResult.Cancel;
            CancelEvent?.Invoke(this, new EventArgs());
            Close();
        }

        /// <summary>
        /// Reached from the Close button, the Escape key and tooltip deactivation.
        /// </summary>
        private void CloseRequest()
        {
            DialogResult = DialogBaseResult.Close;
            CloseEvent?.Invoke(this, new EventArgs());
            Close();
        }

        /// <summary>
        /// Fills in texts only for custom buttons that are visible at the moment of the call; a
        /// button made visible later keeps its previous content until the next call.
        /// </summary>
        private void DrawControl()
        {
            if (PART_Custom1.Visibility == Visibility.Visible)
            {
                // Null or empty text keeps the button's XAML content.
                if (!string.IsNullOrEmpty(CustomButton1Text))
                {
                    PART_Custom1.Content = CustomButton1Text;
                    if (Owner != null) { PART_Custom1.FontSize = Owner.FontSize; }
                }
            }

            if (PART_Custom2.Visibility == Visibility.Visible)
            {
                if (!string.IsNullOrEmpty(CustomButton2Text))
                {
                    PART_Custom2.Content = CustomButton2Text;
                    if (Owner != null) { PART_Custom2.FontSize = Owner.FontSize; }
                }
            }
            if (PART_Custom3.Visibility == Visibility.Visible)
            {
                if (!string.IsNullOrEmpty(CustomButton3Text))
                {
                    PART_Custom3.Content = CustomButton3Text;
                    if (Owner != null) { PART_Custom3.FontSize = Owner.FontSize; }
                }
            }
            if (PART_Custom4.Visibility == Visibility.Visible)
            {
                if (!string.IsNullOrEmpty(CustomButton4Text))
                {
                    PART_Custom4.Content = CustomButton4Text;
                    if (Owner != null) { PART_Custom4.FontSize = Owner.FontSize; }
                }
            }

            // This is the only line that makes the help button follow HelpButton.
            PART_HelpButton.Visibility = HelpButton == true ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion Private Functions

        #region Event Functions
        /// <summary>
        /// Each click handler forwards to the same request method that Window_KeyDown uses, so
        /// mouse and keyboard give identical results.
        /// </summary>
        private void PART_Custom1_Click(object sender, RoutedEventArgs e)
        {
            Custom1_Request();
        }

        private void PART_Custom2_Click(object sender, RoutedEventArgs e)
        {
            Custom2_Request();
        }

        private void PART_Custom3_Click(object sender, RoutedEventArgs e)
        {
            Custom3_Request();
        }

        private void PART_Custom4_Click(object sender, RoutedEventArgs e)
        {
            Custom4_Request();
        }

        private void PART_OkButton_Click(object sender, RoutedEventArgs e)
        {
            OkRequest();
        }

        private void PART_YesButton_Click(object sender, RoutedEventArgs e)
        {
            YesRequest();
        }

        private void PART_NoButton_Click(object sender, RoutedEventArgs e)
        {
            NoRequest();
        }

        private void PART_CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelRequest();
        }

        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseRequest();
        }

        private void PART_HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // The help button neither closes the dialog nor sets DialogResult; it passes HelpId to
            // subscribers, and nothing happens if there are none.
            HelpEvent?.Invoke(this, HelpId);
        }

        /// <summary>
        /// Runs once the window has an HWND, which both the style changes and the owner lookup
        /// need.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-tooltip dialog with no buttons keeps its system menu, and so its caption close
            // button, losing only maximize and minimize.
            if (dialogBaseButtons == DialogBaseVisibleButtons.None && IsToolTip == false)
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                int CStyle = GetWindowLong(hwnd, GWL_STYLE);

                // Example: a style with the system menu, maximize and minimize bits all set comes
                // back with only the system menu bit of the three.
                SetWindowLong(hwnd, GWL_STYLE, CStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
            }
            else
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                // Every other dialog, tooltips included, loses the system menu, which removes the
                // caption buttons, so it is closed through its own buttons, keys or deactivation.
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU & ~WS_MAXIMIZEBOX);
            }

            // SameOwnerArea needs an owner; without one the else branch runs, and SameOwnerArea
            // matches neither autosize test there, so the size is left alone.
            if (((Window)sender).Owner != null && Autosize == AutosizeType.SameOwnerArea)
            {
                WindowInteropHelper WInteropHelper = new WindowInteropHelper(((Window)sender).Owner);
                Forms.Screen screen = Forms.Screen.FromHandle(WInteropHelper.Handle);

                // The owner rectangle comes from Win32 in screen pixels and is assigned to Left
                // and Top unchanged.
                if (GetWindowRect(WInteropHelper.Handle, out RECT Rect))
                {

                    // A negative edge, for instance -8, is replaced by the left or top of the
                    // owner's screen bounds, such as 0 on a screen at the origin.
                    if (Rect.Left < 0) { Left = screen.Bounds.Left; } else { Left = Rect.Left; };
                    if (Rect.Top < 0) { Top = screen.Bounds.Top; } else { Top = Rect.Top; }
                }
                else
                {
                    // If GetWindowRect fails, the dialog goes to the top-left corner of the
                    // owner's screen.
                    Left = screen.Bounds.Left;
                    Top = screen.Bounds.Top;
                }

                // ActualWidth and ActualHeight are the owner's rendered size in device-independent
                // units, so the dialog takes the owner's size.
                Width = ((Window)sender).Owner.ActualWidth;
                Height = ((Window)sender).Owner.ActualHeight;
            }
            else
            {
                if (Autosize == AutosizeType.AutosizeWidth || Autosize == AutosizeType.AutosizeBoth)
                {
                    // The width comes from the measured DesiredSize plus PART_LayoutGrid's side
                    // margins; for example, DesiredSize.Width 300 with margins 10 and 10 gives
                    // Width 320. None leaves the XAML size.
                    Width = DesiredSize.Width + PART_LayoutGrid.Margin.Left + PART_LayoutGrid.Margin.Right;
                }
                if (Autosize == AutosizeType.AutosizeHeight || Autosize == AutosizeType.AutosizeBoth)
                {
                    // Same rule for height, with the grid's top and bottom margins added to
                    // DesiredSize.Height.
                    Height = DesiredSize.Height + PART_LayoutGrid.Margin.Top + PART_LayoutGrid.Margin.Bottom;
                }
            }
        }

        /// <summary>
        /// Each shortcut acts only when its button set is active, except Escape, and calls the same
        /// request method as the button.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return triggers Ok only for the four sets that include the Ok button.
                if (DialogBaseButtons == DialogBaseVisibleButtons.Ok || DialogBaseButtons == DialogBaseVisibleButtons.OkCancel
               || DialogBaseButtons == DialogBaseVisibleButtons.OkClose || DialogBaseButtons == DialogBaseVisibleButtons.OkCancelClose)
                {
                    OkRequest();
                }
            }
            else if (e.Key == Key.Y)
            {
                // Y and N act only in the sets that show the Yes or No button respectively.
                if (DialogBaseButtons == DialogBaseVisibleButtons.Yes || DialogBaseButtons == DialogBaseVisibleButtons.YesNo
               || DialogBaseButtons == DialogBaseVisibleButtons.YesCancel || DialogBaseButtons == DialogBaseVisibleButtons.YesNoCancel)
                {
                    YesRequest();
                }
            }
            else if (e.Key == Key.N)
            {
                if (DialogBaseButtons == DialogBaseVisibleButtons.No || DialogBaseButtons == DialogBaseVisibleButtons.YesNo
               || DialogBaseButtons == DialogBaseVisibleButtons.NoCancel || DialogBaseButtons == DialogBaseVisibleButtons.YesNoCancel)
                {
                    NoRequest();
                }
            }
            else if (e.Key == Key.Cancel)
            {
                // Key.Cancel is a different key from Escape; it triggers Cancel only for the seven
                // sets that show the Cancel button.
                if (DialogBaseButtons == DialogBaseVisibleButtons.Cancel || DialogBaseButtons == DialogBaseVisibleButtons.OkCancel
               || DialogBaseButtons == DialogBaseVisibleButtons.CancelClose || DialogBaseButtons == DialogBaseVisibleButtons.YesCancel
               || DialogBaseButtons == DialogBaseVisibleButtons.NoCancel || DialogBaseButtons == DialogBaseVisibleButtons.OkCancelClose
               || DialogBaseButtons == DialogBaseVisibleButtons.YesNoCancel)
                {
                    CancelRequest();
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape always closes with DialogBaseResult.Close and raises CloseEvent, whatever
                // buttons are shown, even None.
                CloseRequest();
            }
            else if (e.Key == Key.D1 || e.Key == Key.NumPad1)
            {
                // Top-row and keypad digits both work; digit n acts only when a set showing custom
                // button n is active, so 1 works in all four custom sets and 4 only in
                // Custom1_2_3_4.
                if (DialogBaseButtons == DialogBaseVisibleButtons.Custom1 || DialogBaseButtons == DialogBaseVisibleButtons.Custom1_2
                || DialogBaseButtons == DialogBaseVisibleButtons.Custom1_2_3 || DialogBaseButtons == DialogBaseVisibleButtons.Custom1_2_3_4)
                {
                    Custom1_Request();
                }
            }
            else if (e.Key == Key.D2 || e.Key == Key.NumPad2)
            {
                if (DialogBaseButtons == DialogBaseVisibleButtons.Custom1_2 || DialogBaseButtons == DialogBaseVisibleButtons.Custom1_2_3
                || DialogBaseButtons == DialogBaseVisibleButtons.Custom1_2_3_4)
                {
                    Custom2_Request();
                }
            }
            else if (e.Key == Key.D3 || e.Key == Key.NumPad3)
            {
                if (DialogBaseButtons == DialogBaseVisibleButtons.Custom1_2_3 || DialogBaseButtons == DialogBaseVisibleButtons.Custom1_2_3_4)
                {
                    Custom3_Request();
                }
            }
            else if (e.Key == Key.D4 || e.Key == Key.NumPad4)
            {
                if (DialogBaseButtons == DialogBaseVisibleButtons.Custom1_2_3_4)
                {
                    Custom4_Request();
                }
            }
        }

        private void DialogBaseWindow_Closing(object sender, CancelEventArgs e)
        {
            // Marks the window as closing so OnDeactivated ignores the deactivation that follows;
            // the close is never cancelled here.
            isClosing = true;
        }
        #endregion Event Functions

        #region Enums
        /// <summary>
        /// All available of the buttons to show into the dialog/messagebox
        /// </summary>
        public enum DialogBaseVisibleButtons
        {
            /// <summary>
            /// None hides every button, leaving Escape and, for non-tooltips, the caption close
            /// button.
            /// </summary>
            None,
            Ok,
            Cancel,
            Yes,
            No,
            Close,

            OkCancel,
            OkClose,
            CancelClose,
            YesNo,
            YesCancel,
            NoCancel,

            OkCancelClose,
            YesNoCancel,

            /// <summary>
            /// Custom sets show custom buttons 1 to n in order, and no set shows a custom button
            /// together with a standard one.
            /// </summary>
            Custom1,
            Custom1_2,
            Custom1_2_3,
            Custom1_2_3_4
        }

        /// <summary>
        /// How to position the buttons on the dialog
        /// </summary>
        public enum DialogBaseButtonsPosition
        {
            Center,
            Left,
            Right,
            Stretch
        }

        /// <summary>
        /// What is the current dialog response
        /// </summary>
        public enum DialogBaseResult
        {
            /// <summary>
            /// Ok is the zero value, so DialogResult reads Ok until a request method assigns
            /// another value.
            /// </summary>
            Ok,
            Yes,
            No,
            Cancel,
            Close,

            Custom1,
            Custom2,
            Custom3,
            Custom4,
        }

        /// <summary>
        /// Read only by Window_Loaded: the three Autosize values add measured width, height or
        /// both, and SameOwnerArea copies the owner's position and size.
        /// </summary>
        public enum AutosizeType
        {
            None,
            AutosizeWidth,
            AutosizeHeight,
            AutosizeBoth,
            SameOwnerArea
        }
        #endregion Enums
    }
}
