/*
 * A numeric spin box backed by Value, Minimum and Maximum dependency properties, which default to
 * 0, 0 and 10. The up and down buttons and arrow keys step Value by one and clamp it at the bound
 * it crosses. Typed or pasted text with any non-digit is rejected before it reaches the TextBox.
 * Text that still fails to parse or falls out of range is undone after the change. Init must be
 * called once Maximum is set to limit how many characters can be typed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Armour
{
    /// <summary>
    /// Interaction logic for UpDown.xaml
    /// </summary>
    public partial class UpDown : UserControl
    {
        #region Value
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(UpDown), new PropertyMetadata(0));

        /// <summary>
        /// The underlying value of the control.
        /// </summary>
        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        #endregion


        #region Minimum
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(UpDown), new PropertyMetadata(0));

        /// <summary>
        /// The minimum value of the control.
        /// </summary>
        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }
        #endregion


        #region Maximum
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(UpDown), new PropertyMetadata(10));

        /// <summary>
        /// The maximum value of the control.
        /// </summary>
        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
        #endregion


        #region Constructors

        /// <summary>
        /// Matches any run of characters other than 0-9, so a minus sign can never be entered and
        /// values typed by hand are non-negative.
        /// </summary>
        private readonly Regex notNumbers = new Regex("[^0-9]+");

        /// <summary>
        /// Constructs a new <see cref="UpDown"/> control.
        /// </summary>
        public UpDown()
        {
            // Initialize
            InitializeComponent();

            // Register paste filter
            DataObject.AddPastingHandler(input, Input_PasteFilter);
        }
        #endregion


        #region Public methods

        public void Init()
        {
            // Limits the input to the digit count of Maximum; Maximum 10 gives 2 characters and
            // Maximum 250 gives 3.
            input.MaxLength = Maximum.ToString().Length;
        }
        #endregion


        #region Private methods

        /// <summary>
        /// Sets the value of the control.
        /// </summary>
        /// <param name="newValue">The new value of the control.</param>
        private void SetControlValue(int newValue)
        {
            // Set value
            Value = newValue;

            // Set caret position
            input.Select(input.Text.Length, 0);
            // Puts the caret after the last character and scrolls there, so further typing
            // appends.
            input.ScrollToEnd();
        }
        #endregion


        #region Event handlers

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // Guards the +1 against overflow. A result inside the range is set, and one above
            // Maximum is clamped to Maximum. A result still below Minimum (Value -5, Minimum 0
            // gives -4) leaves Value unchanged.
            if (Value < int.MaxValue)
            {
                int newValue = Value + 1;
                if (newValue >= Minimum && newValue <= Maximum)
                    SetControlValue(newValue);
                else if (newValue > Maximum)
                    SetControlValue(Maximum);
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the up button: the guard prevents underflow, a result below Minimum is
            // clamped to Minimum, and one still above Maximum changes nothing.
            if (Value > int.MinValue)
            {
                int newValue = Value - 1;
                if (newValue >= Minimum && newValue <= Maximum)
                    SetControlValue(newValue);
                else if (newValue < Minimum)
                    SetControlValue(Minimum);
            }
        }

        private void Input_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = notNumbers.IsMatch(e.Text);
        }

        private void Input_PasteFilter(object sender, DataObjectPastingEventArgs e)
        {
            // A paste goes through only when the source is a TextBox and its Unicode text is
            // non-empty and all digits; anything else cancels the paste.
            bool pasteValid = false;
            if (e.Source is TextBox && e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                if (e.SourceDataObject.GetData(DataFormats.UnicodeText) is string pasteString && !string.IsNullOrEmpty(pasteString))
                    pasteValid = !notNumbers.IsMatch(pasteString);
            }

            if (!pasteValid)
                e.CancelCommand();
        }

        /// <summary>
        /// With Minimum 0 and Maximum 10, typing 5 after "1" gives "15", which is out of range and
        /// gets undone back to "1". Emptied text is reset to Minimum. Both corrections are queued
        /// on the dispatcher so they run after the current text change completes.
        /// </summary>
        private void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When the text no longer matches the format, undo the previous operation
            if (!string.IsNullOrWhiteSpace(input.Text) && int.TryParse(input.Text, out int value) && value >= Minimum && value <= Maximum)
                return;

            // Set value to minimum
            if (input.Text == string.Empty)
                Dispatcher.InvokeAsync(() => SetControlValue(Minimum));
            
            // Undo value
            else if (input.CanUndo)
                Dispatcher.InvokeAsync(() => input.Undo());
        }

        private void Input_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The click handlers ignore their arguments, so null is passed. Marking the key
            // handled stops the TextBox from also acting on the arrow key.
            if (e.Key == Key.Up)
            {
                UpButton_Click(this, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                DownButton_Click(this, null);
                e.Handled = true;
            }
        }
        #endregion
    }
}
