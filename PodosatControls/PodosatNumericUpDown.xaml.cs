using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace PodosatControls
{
    /// <summary>
    /// Numeric field with up and down buttons. The value is empty (null) while the box is empty.
    /// </summary>
    public partial class PodosatNumericUpDown : UserControl
    {
        private double? value;
        private bool updatingText = false;

        /// <summary>
        /// Occurs on every change of the value, typed, clicked or set from code.
        /// </summary>
        public event ValueChangedEventHandler ValueChanged;

        public PodosatNumericUpDown()
        {
            InitializeComponent();
        }

        public double? Value
        {
            get { return value; }
            set
            {
                this.value = value;
                ShowValue();
                ValueChanged?.Invoke();
            }
        }

        /// <summary>
        /// A read-only field can be neither typed in nor changed with its buttons.
        /// </summary>
        public bool Readonly
        {
            get { return txtValue.IsReadOnly; }
            set
            {
                txtValue.IsReadOnly = value;
                btnUp.IsEnabled = !value;
                btnDown.IsEnabled = !value;
            }
        }

        private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updatingText)
                return;

            double typed;
            if (txtValue.Text.Length == 0)
            {
                value = null;
                ValueChanged?.Invoke();
            }
            else if (double.TryParse(txtValue.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out typed))
            {
                value = typed;
                ValueChanged?.Invoke();
            }
            else
            {
                // A text that is not a number is refused: the box goes back to the value.
                ShowValue();
                txtValue.CaretIndex = txtValue.Text.Length;
            }
        }

        /// <summary>
        /// Shows the value in the box without parsing it back.
        /// </summary>
        private void ShowValue()
        {
            updatingText = true;
            txtValue.Text = value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : "";
            updatingText = false;
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            Value = (value ?? 0) + 1;
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            // The fields hold sizes and measures, which are never below 0.
            if ((value ?? 0) >= 1)
                Value = (value ?? 0) - 1;
        }

        /// <summary>
        /// Handler of ValueChanged.
        /// </summary>
        public delegate void ValueChangedEventHandler();
    }
}
