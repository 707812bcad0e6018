/*
 * Checks that a connected instrument is supported and matches the selected one, and disconnects
 * from a device. CheckIdentity runs its checks on the identity read from the device in a fixed
 * order. It stops at the first failure, logs it with Serilog and shows an error message.
 * CheckSelectedIdentityForWriting first validates all parameter values, then compares the
 * OpenedInstrument of the shared ApplicationModel singleton with the connected instrument field by
 * field, again stopping at the first mismatch. Disconnect stops the connection timers, then
 * optionally unlocks the device and closes the port, and finally clears the connected flag.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using InstrumentManager.Ext;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using Serilog;
using Constants = InstrumentManager.Models.Constants;

namespace InstrumentManager.Helpers
{
    public sealed class ConnectionHelper
    {
        /// <summary>
        /// Shared singleton; the writing check reads OpenedInstrument from it as the reference to
        /// compare against.
        /// </summary>
        private readonly ApplicationModel model = ApplicationModel.Instance;

        /// <summary>
        /// Used only by CheckSelectedIdentityForWriting, to validate parameter values before any
        /// instrument comparison.
        /// </summary>
        private readonly ParameterHelper parameterHelper = new ParameterHelper();

        /// <summary>
        ///     Проверяет соответствие выбранного прибора к идентефикационному коду подключенного устройства.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckIdentity(Instrument instr, CheckMode mode)
        {
            // A null instrument or a null Identity returns false silently, with no log entry and
            // no message, unlike the later checks.
            if (instr is null)
            {
                return false;
            }

            if (instr.Identity is null)
            {
                return false;
            }

            var ide = instr.Identity;

            var tmpName = ide.InstrumentName;

            // All is true when no supported instrument has this name, so an empty InstrumentList
            // rejects every device.
            if (ApplicationModel.Instance.InstrumentList.All(p => p.Name != tmpName))
            {
                Log.ForContext<ConnectionHelper>().Warning(string.Format(
                    "Версия аппаратуры подключенного прибора {0} не найдена в списке поддерживаемых.",
                    ide.InstrumentName));

                IMUtilities.ShowMessageError(string.Format(Warnings.I002, ide.InstrumentName));
                return false;
            }

            // Only whether parsing succeeds matters here: "1.2.3" passes, while "v1.2" or an empty
            // string fails.
            if (!Version.TryParse(ide.Firmware, out var firmware))
            {
                Log.ForContext<ConnectionHelper>().Error("Не удалось прочитать версию прошивки прибора.");

                IMUtilities.ShowMessageError(Warnings.E064);
                return false;
            }

            // In FirmwareUpdate mode the program, flag, approval and hardware code checks are
            // skipped. Connection and Restore run every check.
            if (mode == CheckMode.FirmwareUpdate)
            {
                return true;
            }

            // Casting an int to an enum never fails for undefined values, so the ContainsKey
            // lookup is what rejects unknown program numbers.
            if (!Constants.Collections.ExistingPrograms
                .ContainsKey((Constants.Collections.Programs)ide.ActiveProgram))
            {
                Log.ForContext<ConnectionHelper>().Error(
                    string.Format("Неизвестная программа прибора, активная программа прибора = {0}.", ide.ActiveProgram));

                IMUtilities.ShowMessageError(string.Format(Warnings.E065, ide.ActiveProgram));

                return false;
            }

            // The boundary is inclusive: a value of 111 passes and 112 is rejected.
            if (ide.Flag_metrico > 111)
            {
                Log.ForContext<ConnectionHelper>().Error(string.Format("Определили что прибор не поддерживает функции " +
                                                                       "обновления прошивки или восстановления настроек, Фл.м = {0}.",
                    ide.Flag_metrico));

                IMUtilities.ShowMessageError(string.Format(Warnings.I004, ide.Flag_metrico));

                return false;
            }

            // A program known globally must also be listed for this particular instrument.
            if (!instr.Programs.Contains(ide.ActiveProgram))
            {
                Log.ForContext<ConnectionHelper>().Error(
                    string.Format("Активная программа подключенного прибора {0} недоступна для выбранного прибора.",
                        ide.ActiveProgram));

                IMUtilities.ShowMessageError(string.Format(Warnings.E065, ide.ActiveProgram));

                return false;
            }

            // Contains relies on the approval type's equality. The ?. operators in the messages
            // allow for a null approval from the device.
            if (!instr.Approvals.Contains(ide.Approval))
            {
                Log.ForContext<ConnectionHelper>().Error(
                    string.Format("Утверждение прибора {0} отличается от оригинального.", ide.Approval?.VerboseName));

                IMUtilities.ShowMessageError(
                    string.Format(string.Format(Warnings.E066, ide.Approval?.VerboseName)));
                return false;
            }

            // The hardware code must equal the Code of at least one entry in HwCodes. The message
            // reports ide.Model rather than the code itself.
            if (!instr.HwCodes.Where(p => p.Code == ide.HwCode).Any())
            {
                Log.ForContext<ConnectionHelper>().Warning(string.Format(
                    "Идентификационный код аппаратуры прибора отличается от оригинального, выбран {0}.", ide.Model));

                IMUtilities.ShowMessageError(string.Format(Warnings.I002, ide.Model));
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Проверяет соответствие устройств, выбранного и подключенного, при записи данных.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckSelectedIdentityForWriting(Instrument connectedInstrument)
        {

            // Any error returned by the parameter validation aborts the write before the
            // instruments are compared.
            var errors = parameterHelper.IsEveryValueCorrect();

            if (errors.Count > 0)
            {
                // The count fills the E001 format. Each error then goes on its own line prefixed
                // with " - ", so two errors give the header with 2 followed by two bullet lines.
                var errorString = string.Format(Warnings.E001 + Environment.NewLine, errors.Count);

                foreach (var item in errors)
                {
                    errorString += string.Format(Environment.NewLine + " - {0}", item);
                }

                // The message is shown through the application dispatcher, so it runs on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IMUtilities.ShowMessageError(errorString);
                });
                return false;
            }

            // The checks below each return on the first mismatch, so the user sees only one
            // mismatch per attempt.
            if (model.OpenedInstrument.Name != connectedInstrument.Name)
            {
                Log.ForContext<ConnectionHelper>().Warning(string.Format(
                    "Выбранная версия прошивки {0} отличается от подключенной {1}.",
                    model.OpenedInstrument.NameAndFw, connectedInstrument.NameAndFw));

                IMUtilities.ShowMessageError(string.Format(Warnings.I006, model.OpenedInstrument.NameAndFw,
                    connectedInstrument.NameAndFw));
                return false;
            }

            // The opened instrument's lower firmware bound must not exceed the connected one's.
            // For example, opened 2 against connected 1 fails, while opened 1 against connected 2
            // passes.
            if (model.OpenedInstrument.FirmwareFrom > connectedInstrument.FirmwareFrom)
            {
                Log.ForContext<ConnectionHelper>().Warning(string.Format(
                    "Выбранная версия прошивки {0} отличается от подключенной {1}.",
                    model.OpenedInstrument.NameAndFw, connectedInstrument.NameAndFw));

                IMUtilities.ShowMessageError(string.Format(Warnings.I006, model.OpenedInstrument.NameAndFw,
                    connectedInstrument.NameAndFw));
                return false;
            }

            // The upper bounds are compared the same way: the opened instrument's bound may be
            // equal to or below the connected one's.
            if (model.OpenedInstrument.FirmwareTo > connectedInstrument.FirmwareTo)
            {
                Log.ForContext<ConnectionHelper>().Warning(string.Format(
                    "Выбранная версия прошивки {0} отличается от подключенной {1}.",
                    model.OpenedInstrument.NameAndFw, connectedInstrument.NameAndFw));

                IMUtilities.ShowMessageError(string.Format(Warnings.I006, model.OpenedInstrument.NameAndFw,
                    connectedInstrument.NameAndFw));
                return false;
            }

            // Compares the Model of each side's SelectedHwCode, not the codes themselves.
            if (model.OpenedInstrument.SelectedHwCode.Model != connectedInstrument.SelectedHwCode.Model)
            {
                Log.ForContext<ConnectionHelper>().Warning(string.Format(
                    "Выбранное {0} отличается от подключенного {1}.",
                    model.OpenedInstrument.SelectedHwCode.Model, connectedInstrument.SelectedHwCode.Model));

                IMUtilities.ShowMessageError(string.Format(Warnings.I006, model.OpenedInstrument.SelectedHwCode.Model,
                    connectedInstrument.SelectedHwCode.Model));
                return false;
            }

            var openedProgram = model.OpenedInstrument.SelectedProgram;
            var connectedProgram = connectedInstrument.SelectedProgram;

            // Any difference in the selected program blocks writing. The log and message use
            // SelectedProgramMessage for display.
            if (openedProgram != connectedProgram)
            {
                Log.ForContext<ConnectionHelper>().Warning(string.Format(
                    "Выбранная программа {0} отличается от подключенной {1}.",
                    model.OpenedInstrument.SelectedProgramMessage, connectedInstrument.SelectedProgramMessage));

                IMUtilities.ShowMessageError(string.Format(Warnings.I006, model.OpenedInstrument.SelectedProgramMessage,
                    connectedInstrument.SelectedProgramMessage));
                return false;
            }

            // Equals is called on the opened instrument's SelectedApproval, so that value must not
            // be null at this point.
            if (!model.OpenedInstrument.SelectedApproval.Equals(connectedInstrument.SelectedApproval))
            {
                Log.ForContext<ConnectionHelper>().Warning(string.Format(
                    "Выбранное {0} отличается от подключенного {1}.",
                    model.OpenedInstrument.SelectedApproval.VerboseName, connectedInstrument.SelectedApproval.VerboseName));

                IMUtilities.ShowMessageError(string.Format(Warnings.I006, model.OpenedInstrument.SelectedApproval.VerboseName,
                    connectedInstrument.SelectedApproval.VerboseName));
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Отключается от устройства.
        /// </summary>
        /// <param name="closePort">Закрывать ли порт.</param>
        /// <param name="unlock">Разблокировать ли панель устройства.</param>
        public static async Task Disconnect(bool closePort = true, bool unlock = true)
        {
            // The helper is created even when the method ends up doing nothing.
            var modbus = new ModbusHelper();

            // Work is done only when the device is flagged as connected and an instrument is
            // opened. Otherwise the method returns without changing any state.
            if (ApplicationModel.Instance.IsConnectedInstrument)
            {
                if (ApplicationModel.Instance.OpenedInstrument != null)
                {
                    // The timers are stopped before the port is used for the unlock command and
                    // before the port is closed.
                    await ConnectionTimers.Instance.StopTimers();

                    var serialport = ApplicationModel.Instance.OpenedInstrument.Serialport;

                    if (unlock)
                    {
                        // Sends command 19 with false through the instrument's serial port, and
                        // only when unlock is set.
                        await modbus.SendCommandAsync(serialport, 19, false);
                    }

                    if (closePort)
                    {
                        await ModbusHelper.ClosePort(serialport);
                    }

                    // The flag is cleared even when closePort is false, which leaves the port open
                    // while the model reports no connection.
                    ApplicationModel.Instance.IsConnectedInstrument = false;
                }
            }
        }

        /// <summary>
        ///     Типы проверок подключенного устройства.
        /// </summary>
        public enum CheckMode
        {
            /// <summary>
            /// Only FirmwareUpdate changes the path taken by CheckIdentity. Connection and Restore
            /// are handled identically there.
            /// </summary>
            Connection,

            FirmwareUpdate,

            Restore
        }
    }
}
