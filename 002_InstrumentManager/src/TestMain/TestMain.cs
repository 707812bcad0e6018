/*
 * Points the DataDirectory to the app data folder, then loads the saved theme file from the themes
 * folder as the application's only merged resource dictionary and stores its name back in the
 * settings. Last, it applies the culture named in the settings. Any failure while loading the
 * theme shows a message box and returns before the culture is set.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace InstrumentManager.TestMain
{
    class TestMain
    {
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.SetData("DataDirectory", Constants.Paths.BaseAppData);

            try
            {
                // Matches each theme file's name, without its extension, against the saved theme
                // name.
                string theme = Directory.GetFiles(Constants.Paths.Themes).FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == Properties.Settings.Default.Theme);

                // If no file matches, the first file in the folder is used. If the folder is
                // empty, theme stays null and the Uri constructor throws, so the catch block
                // handles it.
                if (theme == null)
                    theme = Directory.GetFiles(Constants.Paths.Themes).FirstOrDefault();

                Uri uri = new Uri(theme);

                // Saving the name makes a fallback theme the stored choice for the next start.
                Properties.Settings.Default.Theme = Path.GetFileNameWithoutExtension(theme);
                Properties.Settings.Default.Save();

                ResourceDictionary skin = new ResourceDictionary();
                skin.Source = uri;
                // Constructing an Application sets Application.Current, so the lines below have an
                // instance to work with.
                if (Application.Current == null)
                    new Application();
                // Clearing first makes the new skin the only merged dictionary.
                Application.Current.Resources.MergedDictionaries.Clear();
                Application.Current.Resources.MergedDictionaries.Add(skin);
            }
            catch
            {
                MessageBox.Show("Загрузка темы оформления не удалась!");
                return;
            }

            IMUtilities.SetGlobalCulture(CultureInfo.GetCultureInfo(Properties.Settings.Default.Language));
        }
    }
}
