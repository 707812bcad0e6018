/*
 * Static color helpers for the UI. They provide a fixed brush per channel, a relative luminance
 * measure, and a black or white text brush chosen from that measure. A brush per profile id comes
 * from the application resources or a shared palette.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using static InstrumentManager.Models.Configuration;

namespace InstrumentManager.Models
{
    public static class IMColors
    {
        public static SolidColorBrush GetCoolColor(int channel, byte alpha)
        {
            SolidColorBrush solidColorBrush = null;
            switch (channel)
            {
                // Channels 0 to 7 and 8 to 15 share one palette of eight colors, so channel 9
                // looks like channel 1.
                case 0:
                case 8:
                    solidColorBrush =
                        new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, 255, 233, 0));
                    break;
                case 1:
                case 9:
                    solidColorBrush =
                        new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, 40, 100, 239));
                    break;
                case 2:
                case 10:
                    solidColorBrush =
                        new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, 69, 209, 0));
                    break;
                case 3:
                case 11:
                    solidColorBrush =
                        new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, 226, 0, 56));
                    break;
                case 4:
                case 12:
                    solidColorBrush =
                        new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, 255, 157, 0));
                    break;
                case 5:
                case 13:
                    solidColorBrush =
                        new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, 0, 188, 209));
                    break;
                case 6:
                case 14:
                    solidColorBrush =
                        new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, 0, 255, 101));
                    break;
                case 7:
                case 15:
                    solidColorBrush =
                        new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, 255, 46, 28));
                    break;

                // Other channels get a color from integer arithmetic. Channel 16 gives R
                // 17*1024/81 = 214, G 4352/273 = 15 and B 2176/625 = 3. Channel -1 gives black
                // because every numerator is zero.
                default:
                    solidColorBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha,
                        (byte)((channel + 1) * 1024 / (5 * channel + 1)),
                        (byte)((channel + 1) * 256 / (17 * channel + 1)),
                        (byte)((channel + 1) * 128 / (39 * channel + 1))));
                    break;
            }
            return solidColorBrush;

        }

        public static double GetLuminance(Brush brush)
        {
            // The cast throws InvalidCastException for any brush that is not a SolidColorBrush.
            var color = ((SolidColorBrush)brush).Color;

            var r = color.R / 255.0;
            // Each channel is converted from sRGB to linear light before weighting, as in the WCAG
            // relative luminance formula. The result runs from 0 for black to 1 for white.
            r = r <= 0.03928 ? r / 12.92 : Math.Pow((r + 0.055) / 1.055, 2.4);

            var g = color.G / 255.0;
            g = g <= 0.03928 ? g / 12.92 : Math.Pow((g + 0.055) / 1.055, 2.4);

            var b = color.B / 255.0;
            b = b <= 0.03928 ? b / 12.92 : Math.Pow((b + 0.055) / 1.055, 2.4);

            return 0.2126 * r + 0.7152 * g + 0.0722 * b;
        }

        public static Brush GetForeground(Brush background)
        {
            var luminance = GetLuminance(background);
            // Above 0.179 the background counts as light and gets black text. The channel 0 yellow
            // (255, 233, 0) scores about 0.80, so its text is black.
            return (Brush)new BrushConverter().ConvertFromString($"{(luminance > 0.179 ? "Black" : "White")}");
        }

        public static Brush GetProfileColor(long id)
        {
            // Id 1 takes the ProgressBarNamal resource, which the as cast turns into null if it is
            // not a SolidColorBrush. Other ids wrap around the palette, so with eight colors, id
            // 10 picks index 2.
            return id == 1 ? Application.Current.Resources["ProgressBarNamal"] as SolidColorBrush : Constants.Collections.ProfileColors[id % Constants.Collections.ProfileColors.Length];
        }
    }
}
