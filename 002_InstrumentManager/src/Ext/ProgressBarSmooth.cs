/*
 * Makes a ProgressBar's Value glide toward a new target instead of jumping. Setting the attached
 * SmoothValue property runs Changing, which animates Value from the old SmoothValue to the new one
 * over 250 ms, or at once when the new value is zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace InstrumentManager.Ext
{
    public class ProgressBarSmooth
    {
        public static readonly DependencyProperty SmoothValueProperty = DependencyProperty.RegisterAttached(
            "SmoothValue", typeof(double), typeof(ProgressBarSmooth),
            new PropertyMetadata((double)0, new PropertyChangedCallback(Changing)));

        public static double GetSmoothValue(DependencyObject obj)
        {
            return (double)obj.GetValue(SmoothValueProperty);
        }

        public static void SetSmoothValue(DependencyObject obj, double value)
        {
            obj.SetValue(SmoothValueProperty, value);
        }

        private static void Changing(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DoubleAnimation doubleAnimation;
            double newValue;
            TimeSpan timeSpan;

            // A target of zero gets a zero-length animation, so a reset shows at once rather than
            // sliding back down.
            if ((double)e.NewValue != 0)
            {
                timeSpan = new TimeSpan(0, 0, 0, 0, 250);
            }
            else
            {
                timeSpan = new TimeSpan(0);
            }

            newValue = (double)e.NewValue;
            // Compose hands off from any animation still running instead of cutting it off, so
            // quick successive updates blend.
            doubleAnimation = new DoubleAnimation((double)e.OldValue, newValue, timeSpan);
            (d as ProgressBar).BeginAnimation(ProgressBar.ValueProperty, doubleAnimation, HandoffBehavior.Compose);
        }
    }
}
