/*
 * Shows a settings dialog that lists the theme files found in the themes folder next to a fixed
 * list of languages, and preselects entries from the saved user settings. On save it writes the
 * choices to Settings.Default, applies a new culture or theme at once, and offers a restart when
 * language, theme or verbose logging changed. Each ThemeItem loads its file as a resource
 * dictionary to read a name and three color values for display.
 */
using InstrumentManager.Helpers;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using InstrumentManager.UControls;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SettingsWindow()
        {
            // Builds one ThemeItem per file in the folder, whatever its extension, and replaces
            // the static list on every new window.
            Themes = Directory.GetFiles(Paths.Themes).Select(p => new ThemeItem(p)).ToList();
            // The combo reads the list once, here.
            InitializeComponent();
            // SingleOrDefault leaves the selection empty when nothing matches and throws if two
            // entries share the same culture or name.
            LanguageComboBox.SelectedValue = Languages.SingleOrDefault(p => p.LangCulture == Settings.Default.Language);
            ThemeComboBox.SelectedValue = Themes.SingleOrDefault(p => p.ThemeName == Settings.Default.Theme);
            AutoDownloadCheckBox.IsChecked = Settings.Default.AutoDownload;
            wSettingWindow.DataContext = this;
            VerboseLogging.IsChecked = Settings.Default.UseVerboseLogging;
        }

        public static List<LanguageItem> Languages { get; set; } = new List<LanguageItem>()
        {
            new LanguageItem(){LangText = "English", LangCulture = "en-US" },
            new LanguageItem(){LangText = "русский", LangCulture = "ru-RU" },
            new LanguageItem(){LangText = "Türkçe", LangCulture = "tr-TR" },
            new LanguageItem(){LangText = "Italiano", LangCulture = "it-IT" },
            new LanguageItem(){LangText = "Español", LangCulture = "es-ES" },
            new LanguageItem(){LangText = "Français", LangCulture = "fr-FR" }
        };

        public static List<ThemeItem> Themes { get; set; } = new List<ThemeItem>();

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a language the method returns before DialogResult is set, so the dialog
            // stays open and nothing is saved.
            if (LanguageComboBox.SelectedItem == null)
            {
                return;
            }

            bool AnyChange = false;

            var lang = (LanguageComboBox.SelectedItem as LanguageItem)?.LangCulture;
            if (lang != null && lang != Settings.Default.Language)
            {
                AnyChange = true;
                Settings.Default.Language = lang;
                // The culture is applied right away, as well as being stored for the next start.
                IMUtilities.SetGlobalCulture(CultureInfo.GetCultureInfo(lang));
            }

            var theme = ThemeComboBox.SelectedItem as ThemeItem;
            if (theme != null && theme.ThemeName != Settings.Default.Theme)
            {
                AnyChange = true;
                Settings.Default.Theme = theme.ThemeName;

                ResourceDictionary rd = new ResourceDictionary();
                Uri uri = new Uri(theme.ThemePath ?? string.Empty);
                rd.Source = uri;
                // Clear removes every merged dictionary, not only the previous theme, so the new
                // file must supply all the resources it needs.
                Application.Current.Resources.MergedDictionaries.Clear();
                Application.Current.Resources.MergedDictionaries.Add(rd);
            }

            // AutoDownload is saved but never sets AnyChange, so changing only this box does not
            // prompt for a restart.
            Settings.Default.AutoDownload = AutoDownloadCheckBox.IsChecked ?? false;

            // An indeterminate check box (null) differs from the stored bool, counts as a change,
            // and is saved as true.
            if (Settings.Default.UseVerboseLogging != VerboseLogging.IsChecked)
            {
                AnyChange = true;
                Settings.Default.UseVerboseLogging = VerboseLogging.IsChecked ?? true;
            }

            // Saving before the restart prompt lets a restarted process read the new values.
            Settings.Default.Save();
            if (AnyChange)
            {
                IMUtilities.AskAndRestart();
            }

            DialogResult = true;
        }
    }

    public class LanguageItem
    {
        public string LangText { get; set; }

        public string LangCulture { get; set; }
    }

    public class ThemeItem
    {
        public string ThemeName { get; set; }

        public string ThemePath { get; set; }

        public string ThemeSprite { get; set; }

        public string ThemeHighlighted { get; set; }

        public string ThemeForeground { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ThemeItem(string themePath)
        {
            ThemePath = themePath;
            // This name is what Settings.Default.Theme stores and what the window matches against,
            // for example "Dark.xaml" gives "Dark".
            ThemeName = System.IO.Path.GetFileNameWithoutExtension(themePath);

            var rd = new ResourceDictionary();
            Uri uri = new Uri(themePath ?? string.Empty);
            rd.Source = uri;
            var resources = rd;

            if (resources != null)
            {
                // A key missing from the theme yields null rather than an exception.
                ThemeSprite = resources[nameof(ColorResources.Sprite)]?.ToString();
                ThemeHighlighted = resources[nameof(ColorResources.Highlighted)]?.ToString();
                ThemeForeground = resources[nameof(ColorResources.Foreground)]?.ToString();
            }
        }
    }
}
