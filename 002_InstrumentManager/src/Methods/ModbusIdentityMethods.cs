/*
 * Identifies an instrument on a serial port by reading five holding registers from address 0,
 * building a ModbusIdentity from them and matching it against the application's instrument list by
 * name and firmware range. For a supported match it reads an extra flag register when the
 * instrument is legacy, then resolves a virtual hardware code from a software-code register before
 * computing the highest firmware update. A failed read, an identity that reports a Modbus error or
 * an unresolvable hardware code yields null. An unmatched or hidden instrument yields the identity
 * marked unsupported.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using Serilog;

namespace InstrumentManager.Methods
{
    public class ModbusIdentityMethods
    {
        private readonly ModbusHelper modbusHelper;

        /// <summary>
        /// Uses the injected helper when given; otherwise it creates its own.
        /// </summary>
        public ModbusIdentityMethods(ModbusHelper helper = null) => modbusHelper = helper ?? new ModbusHelper();

        public async Task<ModbusIdentity> ReadIdentityProcedure(SerialPort port)
        {
            Instrument newInstrument;
            ushort registersCount = 5;
            ushort[] response = new ushort[registersCount];

            // Registers map in order to version, hardware code, production year, serial number and
            // active program; for TLB hardware only the low four bits of register 4 are kept, so
            // 0x23 gives program 3.
            var cmdStatus = await modbusHelper.ReadMultipleRegistersAsync(port, 0, registersCount, response);

            /*
             * No response.
             */
            if (cmdStatus != ModbusError.NoError)
            {
                return null;
            }

            // 'newIdentity' has to be defined here to access it inside the lambda expression below
            var newIdentity = new ModbusIdentity
            {
                PortName = port.PortName,
                BaudRate = port.BaudRate,

                VersionString = "" + response[0],
                HwCode = int.TryParse("" + response[1], out int hwCode) ? hwCode : 0,
                ProductionYear = "" + response[2],
                SerialNumber = "" + response[3],
                ActiveProgram = ((IMUtilities.TypeFromCode(hwCode) == HwType.Tlb) ? (int)(response[4] & 0x0F) : response[4]),
                HasFirmwareUpdate = false
            };

            if (newIdentity.IsModbusError)
            {
                return null;
            }

            // Takes the first entry whose name matches and whose inclusive firmware range contains
            // the reported version, and clones it.
            newInstrument = ApplicationModel.Instance.InstrumentList
                       .FirstOrDefault(p => p.Name == newIdentity.InstrumentName &&
                                            p.FirmwareFrom <= newIdentity.FirmwareVersion &&
                                            p.FirmwareTo >= newIdentity.FirmwareVersion)?.Clone();

            // Returning the identity rather than null lets callers tell an unsupported device from
            // one that did not answer.
            if (newInstrument is null || newInstrument.IsHidden)
            {
                newIdentity.IsUnsupported = true;
                return newIdentity;
            }

            var legacyResponse = new ushort[1];

            // Only legacy instruments have the flag read from the device; all others get a fixed
            // value.
            if (newInstrument.IsLegacy)
            {
                cmdStatus = await modbusHelper.ReadMultipleRegistersAsync(port, ConstantsGetters.GetFlagMetricoRegister(newIdentity), 1, legacyResponse);

                if (cmdStatus != ModbusError.NoError)
                {
                    return null;
                }

                newIdentity.Flag_metrico = legacyResponse[0];
            }
            else
            {
                newIdentity.Flag_metrico = 0x70;
            }

            if (newIdentity.FirmwareVersion != null)
            {
                /*
                 * Manage virtual hardware codes.
                 */
                newIdentity.HwCode = await ManageVirtualHWCode(port, newIdentity);
                // A result of -1 means the hardware type has no software-code register.
                if (newIdentity.HwCode == -1)
                {
                    newIdentity.RequiresUpdate = true;
                    return null;
                }
            }

            FWUpdateMethods.ComputeHigherFirmwareUpdate(newIdentity);

            return newIdentity;
        }

        /// <summary>
        /// Finds the software-code register for the hardware type, reads it into the identity, and
        /// returns the replacement code from the first VirtualHwCodes tuple that matches; with no
        /// match the original code is returned.
        /// </summary>
        public async Task<int> ManageVirtualHWCode(SerialPort port, ModbusIdentity identity)
        {
            int hwCode = identity.HwCode;

            var type = (IMUtilities.TypeFromCode(hwCode));
            if (!Models.Constants.SwCodeRegisters.ContainsKey(type))
            {
                return -1;
            }

            ushort swCodeReg = Models.Constants.SwCodeRegisters[type];

            var swCode = await modbusHelper.ReadSoftwareCode(port, swCodeReg);

            identity.SwCode = swCode;

            /*
             * Manage virtual hardware codes
             */
            foreach ((int, int, int) t in Models.Constants.VirtualHwCodes)
            {
                // An Item2 of -1 matches any software code, so a tuple (10, -1, 12) maps hardware
                // code 10 to 12 whatever the software code is.
                if (t.Item1 == hwCode && (t.Item2 == -1 || t.Item2 == swCode))
                {
                    hwCode = t.Item3;
                    break;
                }
            }

            return hwCode;
        }
    }
}
