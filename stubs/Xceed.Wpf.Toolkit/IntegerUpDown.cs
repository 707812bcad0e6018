// Stands in for Xceed.Wpf.Toolkit.IntegerUpDown of the Extended WPF Toolkit: a text box whose
// text and nullable whole-number Value follow each other, the Value kept within Minimum and
// Maximum.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue, OnLimitChanged));

        public int? Value
        {
            get => (int?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        // Empty text clears the Value; text that is no whole number leaves the Value as it was;
        // a number outside the limits is shown as the limit it was clamped to.
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (string.IsNullOrWhiteSpace(Text))
            {
                Value = null;
            }
            else if (int.TryParse(Text, out int parsed))
            {
                Value = parsed;
                if (Value != parsed)
                    Text = Value.ToString();
            }
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var upDown = (IntegerUpDown)d;
            var value = (int?)baseValue;
            if (value == null)
                return null;
            if (value < upDown.Minimum)
                return upDown.Minimum;
            if (value > upDown.Maximum)
                return upDown.Maximum;
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (IntegerUpDown)d;
            if (upDown.Value == null)
            {
                if (!string.IsNullOrWhiteSpace(upDown.Text))
                    upDown.Text = string.Empty;
            }
            else if (!int.TryParse(upDown.Text, out int shown) || shown != upDown.Value)
            {
                upDown.Text = upDown.Value.ToString();
            }
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }
}
