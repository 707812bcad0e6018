/*
 * Lists the known programs, preselects the instrument's current one and, on confirmation, writes
 * the chosen program number and sends Set_Program. The connection timers are stopped around the
 * exchange and restarted on both paths. A failure shows E007. A success sets DialogResult, which
 * closes the window.
 */
using System.Linq;
using System.Windows;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Sets the program of the connected instrument.
    /// </summary>
    public partial class ChangeProgramWindow : Window
    {
        private readonly ApplicationModel model = ApplicationModel.Instance;
        private readonly ModbusHelper modbusHelper = new ModbusHelper();

        public ChangeProgramWindow()
        {
            InitializeComponent();

            ProgramsList.ItemsSource = ExistingPrograms.ToList();
            // The stored value is cast to Programs so that it matches the listed items.
            if (model.OpenedInstrument?.SelectedProgram != null)
                ProgramsList.SelectedValue = (Programs)model.OpenedInstrument.SelectedProgram.Value;
        }

        private async void ChangeProgramButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProgramsList.SelectedValue == null)
                return;

            // Like the other commands that take a value, the program number is written to
            // registers 50-51 (high word first) before Set_Program is sent.
            var stoppedTimers = await ConnectionTimers.Instance.StopTimers();
            // The program number fits in the low word, so the high word is 0.
            ushort[] values = { 0, (ushort)(Programs)ProgramsList.SelectedValue };
            var result = await modbusHelper.WriteMultipleRegistersAsync(model.OpenedInstrument.Serialport, 50, 2, values, 3);

            // ManageCommand is skipped when the register write has already failed.
            if (result != ModbusError.Ok || !await CommandsHelper.ManageCommand(model.OpenedInstrument, CommandsHelper.Set_Program, true))
            {
                // The timers are restarted before the error is shown, as they are on success.
                await ConnectionTimers.Instance.StartTimer(stoppedTimers);
                IMUtilities.ShowMessageError(Warnings.E007);
                return;
            }

            await ConnectionTimers.Instance.StartTimer(stoppedTimers);
            DialogResult = true;
        }
    }
}
