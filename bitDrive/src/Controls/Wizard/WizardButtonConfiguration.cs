using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Controls.Wizard
{
    /// <summary>
    /// Class to define the characteristics of a wizard button.
    /// </summary>
    public class WizardButtonConfiguration : INotifyPropertyChanged
    {
        #region - Text -

        /// <summary>
        /// Defines the text of the button.
        /// </summary>
        private string text;

        /// <summary>
        /// Text accessor.
        /// </summary>
        /// <see cref="WizardButtonConfiguration"/>
        public string Text
        {
            get
            {
                return this.text;
            }
            // Raises PropertyChanged on every assignment, even when the value is unchanged. The
            // other setters here behave the same way.
            set
            {
                this.text = value;
                // The names are passed explicitly rather than taken from CallerMemberName, so each
                // one must match its property name exactly or bound buttons will not refresh.
                this.NotifyPropertyChanged("Text");
            }
        }
        #endregion

        #region - IsVisible -
        /// <summary>
        /// Defines if the button shall be visible or not.
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// IsVisible accessor.
        /// </summary>
        /// <see cref="WizardButtonConfiguration"/>
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                this.isVisible = value;
                this.NotifyPropertyChanged("IsVisible");
            }
        }
        #endregion

        #region - IsEnabled-

        /// <summary>
        /// Defines if the button shall be enabled or not.
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// IsEnabled accessor.
        /// </summary>
        /// <see cref="IsEnabled"/>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                this.isEnabled = value;
                this.NotifyPropertyChanged("IsEnabled");
            }
        }
        #endregion

        #region - Command -

        /// <summary>
        /// Command of the button.
        /// </summary>
        private ICommand command;

        /// <summary>
        /// Command accessor.
        /// </summary>
        /// <see cref="Command"/>
        public ICommand Command
        {
            get
            {
                return this.command;
            }
            set
            {
                this.command = value;
                this.NotifyPropertyChanged("Command");
            }
        }
        #endregion

        /// <summary>
        /// WizardButtonConfiguration constructor.
        /// </summary>
        /// <see cref="WizardButtonConfiguration"/>
        public WizardButtonConfiguration()
        {
            // Assigning through the properties raises PropertyChanged, which has no subscribers
            // yet. The result is a hidden, disabled button with empty text.
            this.Text = string.Empty;
            this.IsVisible = false;
            this.IsEnabled = false;
            // With a null Command, the bound button does nothing even when IsEnabled is true.
            this.Command = null;
        }

        #region - INotifyPropertyChanged -

        /// <summary>
        /// Event to notify that a property of this class has chaned its value.
        /// </summary>
        /// <see cref="INotifyPropertyChanged"/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event notification method.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <see cref="INotifyPropertyChanged"/>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
