using System.Windows;
using System.Windows.Controls.Primitives;

namespace Controls
{
    /// <summary>
    /// A NumericTextBox with up and down buttons: typing, the wheel and the arrow keys work as in
    /// the text box, and the template's RepeatButtons PART_IncreaseButton and PART_DecreaseButton,
    /// when present, step Value by Step, stopping at Minimum and Maximum.
    /// </summary>
    public class NumericUpDown : NumericTextBox
    {
        private RepeatButton PART_IncreaseButton;

        private RepeatButton PART_DecreaseButton;

        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_IncreaseButton = Template.FindName("PART_IncreaseButton", this) as RepeatButton;
            if (PART_IncreaseButton != null)
            {
                PART_IncreaseButton.Click += PART_IncreaseButton_Click;
            }

            PART_DecreaseButton = Template.FindName("PART_DecreaseButton", this) as RepeatButton;
            if (PART_DecreaseButton != null)
            {
                PART_DecreaseButton.Click += PART_DecreaseButton_Click;
            }
        }

        /// <summary>
        /// A step that would pass the bound lands on it, as with the wheel and the arrow keys.
        /// </summary>
        private void PART_IncreaseButton_Click(object sender, RoutedEventArgs e)
        {
            Value = (Value + Step < Maximum) ? Value + Step : Maximum;
        }

        private void PART_DecreaseButton_Click(object sender, RoutedEventArgs e)
        {
            Value = (Value - Step > Minimum) ? Value - Step : Minimum;
        }
    }
}
