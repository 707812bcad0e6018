/*
 * A Button that also takes its caption from a Text dependency property, so Text can be set or
 * bound like any other property.
 */
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.UControls
{
    public class IconButton : Button
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
                typeof(string),
                typeof(IconButton),
                new PropertyMetadata(TextChanged));
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        /// <summary>
        /// The callback runs only when Text changes value, so Content is left alone until Text is
        /// first set.
        /// </summary>
        private static void TextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The text is what the button shows. A button given only Content keeps it.
            ((IconButton)sender).Content = args.NewValue;
        }
    }
}
