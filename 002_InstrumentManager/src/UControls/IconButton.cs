using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.UControls
{
    public class IconButton : Button
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(IconButton));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }
}
