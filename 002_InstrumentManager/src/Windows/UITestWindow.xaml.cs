/*
 * A test window that shows theme and profile colour swatches and lets the user restyle a sample
 * text. The theme list is built from the background combo's items declared in XAML. The profile
 * list is built from Collections.ProfileColors, with each brush named after a matching system
 * known colour. Both combo handlers copy the selected item's Tag brush onto TestText.
 */
namespace InstrumentManager.Windows
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Helpers;
    using Models;
    using static Models.Constants;

    using Color = System.Drawing.Color;
    using KnownColor = System.Drawing.KnownColor;

    /// <summary>
    /// Interaction logic for UITestWindow.xaml
    /// </summary>
    public partial class UITestWindow : Window
    {
        public UITestWindow()
        {
            InitializeComponent();

            // This must follow InitializeComponent, because it reads ChangeBackgroundCombo.Items,
            // which the XAML creates.
            ThemeColorList.ItemsSource = CreateThemeColorsList();
            ProfileColorsList.ItemsSource = CreateProfileColorsList();
        }

        private List<ProfileColorListItem> CreateThemeColorsList()
        {
            var list = new List<ProfileColorListItem>();
            // Each combo item must be a ComboBoxItem whose Tag is a SolidColorBrush, since Color
            // is read from the cast result.
            foreach (ComboBoxItem cbi in ChangeBackgroundCombo.Items)
            {
                var brush = cbi.Tag as SolidColorBrush;
                list.Add(new ProfileColorListItem()
                {
                    Name = cbi.Content.ToString(),
                    HexValue = brush.Color.ToString(),
                    Background = brush,
                    Foreground = IMColors.GetForeground(brush)
                });
            }

            return list;
        }

        private List<ProfileColorListItem> CreateProfileColorsList()
        {
            List<ProfileColorListItem> colors = new List<ProfileColorListItem>();
            for (int index = 0; index < Collections.ProfileColors.Length; index++)
            {
                var brush = Collections.ProfileColors[index];
                var name = "";
                // The brush's RGB is rebuilt with full alpha and compared against each known
                // colour in enum order, so the first opaque match gives the name and a brush with
                // no match keeps the empty name.
                foreach (KnownColor known in typeof(KnownColor).GetEnumValues())
                {
                    var knownColor = Color.FromKnownColor(known);
                    var color = brush as SolidColorBrush;
                    var c = System.Drawing.Color.FromArgb(color.Color.R, color.Color.G, color.Color.B);

                    if (c.ToArgb() == knownColor.ToArgb())
                    {
                        name = knownColor.Name;
                        break;
                    }
                }

                colors.Add(new ProfileColorListItem()
                {
                    Name = name,
                    HexValue = (brush as SolidColorBrush).Color.ToString(),
                    Background = brush,
                    Foreground = IMColors.GetForeground(brush),
                    Luminance = IMColors.GetLuminance(brush)
                });
            }

            // Ordering by name puts brushes with no known-colour name first, because the empty
            // string sorts before any other name.
            return colors.OrderBy(p => p.Name).ToList();
        }

        private void ChangeBackgroundCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // TestText can still be null if selection changes while the XAML is loading, so the
            // brush is applied only after the text box exists.
            if (TestText != null)
            {
                var cbi = ChangeBackgroundCombo.SelectedItem as ComboBoxItem;
                var brush = cbi?.Tag as SolidColorBrush;
                
                if(brush != null)
                    TestText.Background = brush;
            }
        }

        private void ChangeForegroundCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TestText != null)
            {
                var cbi = ChangeForegroundCombo.SelectedItem as ComboBoxItem;
                var brush = cbi?.Tag as SolidColorBrush;

                if (brush != null)
                    TestText.Foreground = brush;
            }
        }
    }

    /// <summary>
    /// One row in either colour list, holding the swatch brushes, a display name, the colour's hex
    /// text and, for profile colours, its luminance.
    /// </summary>
    public class ProfileColorListItem
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public string Name { get; set; }
        public string HexValue { get; set; }
        public double Luminance { get; set; }
    }
}
