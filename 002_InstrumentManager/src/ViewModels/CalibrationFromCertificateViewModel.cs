/*
 * Adds and removes calibration points taken from a load cell certificate by writing values to the
 * open instrument over Modbus. Each value goes out as two registers followed by the command that
 * takes it, and then an add, delete or reset command is sent. These methods never edit
 * CalibrationPoints. A success only sets SomethingChanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using System.Collections.Generic;

namespace InstrumentManager.ViewModels
{
    /// <summary>
    /// Calibration from a load cell certificate: each point is a weight and the mV/V the
    /// certificate gives for it, written to the instrument instead of being measured.
    /// </summary>
    public class CalibrationFromCertificateViewModel : ObservableObject
    {
        private readonly ParameterHelper pHelper = new ParameterHelper();
        private readonly ModbusHelper modbusHelper = new ModbusHelper();
        private readonly ApplicationModel model = ApplicationModel.Instance;
        /// <summary>
        /// The list is taken from ApplicationModel when the view model is created.
        /// </summary>
        private List<RealCalibrationPoint> calibrationPoints = ApplicationModel.Instance.CurrentRealCalibration;
        private bool busyWindow;

        public List<RealCalibrationPoint> CalibrationPoints
        {
            get => calibrationPoints;
            set
            {
                calibrationPoints = value;
                OnPropertyChanged();
            }
        }

        public bool BusyWindow
        {
            get => busyWindow;
            set
            {
                busyWindow = value;
                OnPropertyChanged();
            }
        }

        public bool SomethingChanged { get; set; }

        /// <summary>
        /// mvv is in mV/V, as the certificate gives it.
        /// </summary>
        public async Task<CalibErrors> InsertPointFromCertificate(double weight, double mvv)
        {
            // Both checks run before anything is sent, so a rejected point leaves the instrument
            // untouched.
            if (CalibrationPoints.Count >= model.RealCalibrationMaxPoints) return CalibErrors.PointsFull;
            // Points store mV/V times 1,000,000, so 2.0 mV/V is compared as 2000000. The equality
            // is exact.
            if (CalibrationPoints.Any(p => p.Mvv == mvv * 1000000 && p.ManualWeight == weight)) return CalibErrors.PointAlreadyExists;

            var instrument = model.OpenedInstrument;
            // The weight goes out as an integer scaled by the current decimals, so 12.5 with 2
            // decimals becomes 1250. The chain stops at the first failure, and any value already
            // written stays on the instrument.
            if (!await WriteValue(instrument.Regs.CalibWeight, weight * Math.Pow(10, pHelper.GetCurrentDecimals()), CommandsHelper.SetWeightCalCertificate) ||
                !await WriteValue(instrument.Regs.Mvv, mvv * 1000000, CommandsHelper.SetMvvCalCertificate) ||
                !await Command(CommandsHelper.AddCalPointCertificate))
            {
                return CalibErrors.ModbusRefused;
            }

            SomethingChanged = true;
            return CalibErrors.NoError;
        }

        public async Task<CalibErrors> InsertZeroPoint(double mvv)
        {
            // The zero point has no count or duplicate check.
            if (!await WriteValue(model.OpenedInstrument.Regs.Mvv, mvv * 1000000, CommandsHelper.SetMvvCalCertificate) ||
                !await Command(CommandsHelper.AddCalZeroPointCertificate))
            {
                return CalibErrors.ModbusRefused;
            }

            SomethingChanged = true;
            return CalibErrors.NoError;
        }

        /// <summary>
        /// The index is the point's position among the points ordered by mV/V.
        /// </summary>
        public async Task RemovePoint(RealCalibrationPoint point)
        {
            var instrument = model.OpenedInstrument;
            // A point missing from the list gives IndexOf −1, which is sent as 65535.
            ushort[] index = { (ushort)CalibrationPoints.OrderBy(p => p.Mvv).ToList().IndexOf(point) };
            if (await modbusHelper.WriteMultipleRegistersAsync(instrument.Serialport, instrument.Regs.CalibIndex, 1, index) == ModbusError.Ok &&
                await Command(instrument.Comms.COM_DelPointCalib))
            {
                SomethingChanged = true;
            }
        }

        public async Task RemoveEveryPoint()
        {
            if (await Command(model.OpenedInstrument.Comms.COM_ResetCalib))
                SomethingChanged = true;
        }

        /// <summary>
        /// Writes a value as two registers, high word first, then the command that takes it.
        /// </summary>
        private async Task<bool> WriteValue(ushort register, double value, ushort command)
        {
            // Math.Round rounds halves to even by default, so 2.5 becomes 2.
            int intValue = (int)Math.Round(value);
            // 70000 splits into 1 and 4464. A negative value such as −1 gives 0xFFFF in both
            // words.
            ushort[] args = { (ushort)(intValue >> 16), (ushort)(intValue & 0xffff) };
            var res = await modbusHelper.WriteMultipleRegistersAsync(model.OpenedInstrument.Serialport, register, 2, args);
            return res == ModbusError.Ok && await Command(command);
        }

        private async Task<bool> Command(ushort command)
        {
            return (await CommandsHelper.ManageCommandSimple(model.OpenedInstrument, command, true)).Error == ModbusError.Ok;
        }
    }
}
