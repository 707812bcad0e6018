using System;
using System.Threading.Tasks;
using InstrumentManager.Helpers;
using InstrumentManager.Properties;
using System.Data.Entity;
using System.Windows;
using InstrumentManager.ViewModels;
using LiveCharts;
using LiveCharts.Wpf;
using Message = InstrumentManager.Properties.Messages;
using InstrumentManager.Models;
using Serilog;
using System.Windows.Controls;
using Application = System.Windows.Application;
using InstrumentManager.Ext;
using System.Net.Sockets;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Media;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
#pragma warning disable
        #region mouse events

        /// <summary>
        /// Change program event
        /// </summary>
        private async void OnChangeProgram(object sender, RoutedEventArgs e)
        {
            new ChangeProgramWindow().ShowDialog();
            // Busy is raised only after the dialog closes, and it is held for a fixed 10000 ms (10
            // s).
            model.IsMainWindowBusy = true;
            await Task.Delay(10000);

            model.IsMainWindowBusy = false;
        }

#if false // other version (LoadDataSync, StartTimers); Connect is MainWindow.Connection.cs's HandleNewConnection
        /// <summary>
        /// New connection window open
        /// </summary>
        private async void OnConnectInstrument(object sender, RoutedEventArgs e)
        {
            // Polling stops before the disconnect, so it cannot run while another instrument is
            // being chosen.
            await ConnectionTimers.Instance.StopTimers();
            if (model.IsConnectedInstrument) { await ConnectionHelper.Disconnect(false, true); }

            IMUtilities.BlurMainWindow();
            ConnectionWindow _connection = new ConnectionWindow();

            // e.Source must box an int. The dialog opens only when LoadDataSync returns true.
            if (_connection.LoadDataSync((int)e.Source) == true)
            {
                _connection.ShowDialog();
            }

            IMUtilities.DeBlurMainWindow();

            // for help convenient
            if (model.IsConnectedInstrument && model.OpenedInstrument != null)
            {
                // An empty name loads the active parameters, and a named instrument restarts the
                // timers. Without a connection, the timers stay stopped.
                if (string.IsNullOrEmpty(model.OpenedInstrument.Name))
                {
                    await model.SetInstrumentActiveParams();
                }
                else
                {
                    await ConnectionTimers.Instance.StartTimers();
                }
            }
        }
#endif
        #endregion mouse events
#pragma warning restore
    }
}
