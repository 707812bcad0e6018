using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using static System.IO.Path;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// AboutWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AboutWindow
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AboutWindow()
        {
            ApplicationModel am = ApplicationModel.Instance;
            InitializeComponent();
            // The combined path must form an absolute URI, otherwise the Uri constructor throws.
            LogoImage.Source = new BitmapImage(new System.Uri(Combine(Paths.Custom, "About.png")));

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            VersionLabel.Text = string.Format("{0}{1}.{2}.{3}.{4}", Messages.Version, version.Major, version.Minor, version.Build, version.Revision);
            UpdateChannelLabel.Text = Messages.Channel + ApplicationModel.Instance.CustomClient;
            // The build time is the assembly file's last write time; "hh" formats hours on a
            // 12-hour clock.
            BuildTimeLabel.Text = Messages.BuildTime + File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("yyyy/MM/dd hh:mm:ss");

            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            CopyrightLabel.Text = am.CustomCpright + Messages.CopyrightLabel + fileVersion.LegalCopyright;
            LinkText.Text = am.CustomLink;
            LinkHypertext.NavigateUri = new System.Uri(am.CustomLink);
            AboutDescription.Text = am.CustomDescription;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process with the link's absolute URI; marking the event handled stops
            // further navigation handling.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
