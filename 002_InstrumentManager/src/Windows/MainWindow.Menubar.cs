/*
 * Menu bar handlers that act on the opened instrument. Each requires an opened, named and
 * connected instrument, stops the connection timers, holds the main window busy while commands
 * run, and disconnects only when command 9999 succeeds. Auto measure also checks software
 * authentication for legal instruments, asks for confirmation, and reads currents before sending
 * 9999.
 */
#pragma warning disable
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using Serilog;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using Message = InstrumentManager.Properties.Messages;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Menu bar events

        /// <summary>
        /// Auto measure with common instrument
        /// </summary>
        private async void OnMenuItemAutoMeasure(object sender, RoutedEventArgs e)
        {
            if (model.OpenedInstrument == null) { return; }

            if (string.IsNullOrEmpty(model.OpenedInstrument.Name)) { return; }

            if (!model.IsConnectedInstrument) { return; }

            // A legal instrument without software authentication gets only a warning, and no
            // command is sent.
            if (model.OpenedInstrument.SelectedIsLegal && passwordHelper.IsNotSwAuthenticated)
            {
                IMUtilities.ShowMessage(Warnings.I048, Warnings.I, image: MessageBoxImage.Exclamation);
                return;
            }

            // The default result is No, so only an explicit Yes goes on.
            if (IMUtilities.ShowMessage(Warnings.I021, Warnings.I015, Message.Yes, Message.Cancel,
                    null, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes) { return; }

            await ConnectionTimers.Instance.StopTimers();

            model.IsMainWindowBusy = true;

            // a read from instrument by group!
            if ((int)(await CommandsHelper.ManageCommandSimple(model.OpenedInstrument,
                    (int)CommandName.READ_CURRENTS, true, false, 150000, 50)).Error != (int)CommandError.SucceedForData)
            {
                // Busy must be cleared on this early return, or the window stays busy after a
                // failed read.
                model.IsMainWindowBusy = false;
                return;
            }

            // Reached only after the read succeeded; this step uses a 60000 timeout against the
            // read's 150000.
            if ((int)(await CommandsHelper.ManageCommandSimple(model.OpenedInstrument,
                    9999, false, false, 60000, 50)).Error == (int)CommandError.SucceedForData)
            {
                // Takes flags (true, true), while the close handler passes (true, false).
                await ConnectionHelper.Disconnect(true, true);
            }

            model.IsMainWindowBusy = false;
        }

        /// <summary>
        /// Sends the closing command to the connected instrument and disconnects when it succeeds
        /// </summary>
        private async void OnMenuItemCloseInstrument(object sender, RoutedEventArgs e)
        {
            if (model.OpenedInstrument == null) { return; }

            if (string.IsNullOrEmpty(model.OpenedInstrument.Name)) { return; }

            if (!model.IsConnectedInstrument) { return; }

            model.IsMainWindowBusy = true;

            await ConnectionTimers.Instance.StopTimers();

            // On a false result the instrument stays connected, and the timers are not restarted
            // here.
            if (await CommandsHelper.ManageCommand(model.OpenedInstrument, 9999, false))
            {
                await ConnectionHelper.Disconnect(true, false);
            }

            // Cleared whether or not the disconnect ran.
            model.IsMainWindowBusy = false;
        }
        #endregion
#pragma warning restore        
    }
}
