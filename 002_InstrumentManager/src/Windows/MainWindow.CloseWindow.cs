using InstrumentManager.Communications;
using InstrumentManager.DbProcessor;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using LiveCharts;
using LiveCharts.Wpf;
using Serilog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Application = System.Windows.Application;
using Message = InstrumentManager.Properties.Messages;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private methods
#pragma warning disable
        /// <summary>
        /// Shutdowns the window.
        /// kill the sockets if dirty. 
        /// </summary>
        private async void OnCloseWindow(object sender, CancelEventArgs e)
        {
            // saving requires save the current config or make it null --->>>
            if (!CheckAndSaveWorkingConfiguration()) { return; }

            // disconnecting from current instrument --->>>
            if (model.IsConnectedInstrument)
            {
                // Awaited so the disconnect finishes before the home page and password state are
                // cleared below.
                await ConnectionHelper.Disconnect();
            }

            // This runs on every close, whether or not an instrument was connected.
            homeworks.EmptyHomePage();

            passwordHelper.UnQualify();                 // clear password 

            // The save prompt appears only when IsConfigurationSaved is set. Answering No skips
            // saving, and the window still closes.
            if (model.IsConfigurationSaved)
            {
                if(IMUtilities.ShowMessage(Message.SaveConfirm, Message.Save, Message.Yes, Message.No) == MessageBoxResult.Yes)
                {
                    SaveConfiguration();
                }
            }

            // must be done at the end!!
            model.OpenedInstrument = null;
            model.ActiveConfiguration = null;
        }
#pragma warning restore
        #endregion
    }
}
