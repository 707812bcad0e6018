/*
 * Turns device identity values and Modbus error codes into constants and display text. The sources
 * are the approval states collection, the application's instrument list (falling back to fixed
 * addresses by hardware type), the HWCodes database table and resource strings. GetApproval
 * matches the masked flag with SingleOrDefault, so more than one match throws. It also writes the
 * full flag onto the shared collection item it returns. Unknown inputs fall back to null, 0, an
 * empty string, the formatted E035 warning or the generic E warning.
 */
namespace InstrumentManager.Helpers
{
    using Context;
    using Models;
    using Properties;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Get constants from tables
    /// </summary>
    public static class ConstantsGetters
    {
        /// <summary>
        /// Метод для получения свойств утверждённого типа
        /// </summary>
        /// <returns>Структура, содержащая свойства утверждённого типа</returns>
        public static Approval GetApproval(int flagMetrico)
        {
            // поиск по таблице со свойствами 
            var approval = Constants.Collections.ExistingApprovalStates
                .Where(p => p.FlagMetrico == (flagMetrico & 123))
                .SingleOrDefault();

            // if found
            if (approval != null)
            {
                // fill 
                approval.CompleteFlagMetrico = flagMetrico;
            }

            // return value
            return approval;
        }

        /// <summary>
        /// Метод для получения адреса регистра с флагом Metrico
        /// </summary>
        /// <returns> Значение регистра с флагом Metrico </returns>
        public static ushort GetFlagMetricoRegister(ModbusIdentity identity)
        {
            // Поиск устройства по названию и версии прошивки
            var dev = ApplicationModel.Instance.InstrumentList
                .FirstOrDefault(p => p.Name == identity.InstrumentName
                    && p.FirmwareFrom <= identity.FirmwareVersion
                    && p.FirmwareTo >= identity.FirmwareVersion);
            // A match needs an equal name and a firmware version inside the inclusive
            // FirmwareFrom..FirmwareTo range; if ranges overlap, the first entry in the list wins.
            if (dev != null)
            {
                // The address comes from the matched device's register map, so the hardware-type
                // table below is never consulted for listed devices.
                var regs = dev.Regs;
                return regs.FlagMetrico;
            }

            // если устройство таблицы - ТЕРМОМЕТР, ТЕРМОГИГРОМЕТР, МНОГОКАНАЛЬНЫЙ ТЕРМОРЕГИСТРАТОР
            // ТЕРМОГИГРОМЕТР СЕРИИ В
            var key = IMUtilities.TypeFromCode(identity.HwCode);
            // Only reached when no instrument list entry matches; the hardware code is classified
            // and three types have fixed register addresses.
            switch (key)
            {
                case HwType.Tlb:
                    return 59;

                case HwType.Multichannel:
                    return 74;

                case HwType.Wxxx:
                    return 111;

                // Any other type, including codes that classify to no known type, yields 0.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Метод для получения максимального количества страниц в EEPROM
        /// </summary>
        /// <returns>
        /// Максимальное количество страниц в EEPROM
        /// </returns>
        public static int GetMaxEepromPages(int hwCode)
        {
            // Tlb hardware gets 8 pages; every other type, unknown ones included, gets 16.
            return (IMUtilities.TypeFromCode(hwCode) == HwType.Tlb) ? 8 : 16;
        }

        /// <summary>
        /// Метод для получения наименования модели
        /// </summary>
        /// <returns>Наименования модели</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetModelFromHWCode(long hw)
        {
            // A context is created and disposed on each call, so every lookup is a separate
            // database query.
            using (var db = new IContext())
            {
                var query = db.HWCodes.FirstOrDefault(p => p.Code == hw);
                if (query != null)
                {
                    return query.DisplayName;
                }
            }

            // Reached when no row has this code; the code is formatted into warning E035 so the
            // caller still gets displayable text.
            return string.Format(Warnings.E035, hw);
        }

        /// <summary>
        /// Метод для получения наименования модели
        /// </summary>
        /// <returns>Наименования модели</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetInstrumentNameFromHWCode(long hw)
        {
            string str = string.Empty;

            using (var db = new IContext())
            {
                var query = db.HWCodes.FirstOrDefault(p => p.Code == hw);
                if (query != null)
                {
                    // Takes the first instrument linked to the code; with no links the
                    // null-conditional leaves str null, which the check below sends to the
                    // warning.
                    str = query.InstrumentHWCode.FirstOrDefault()
                        ?.Instruments.Name;
                }
            }

            // A null or empty name, including a code with no row, falls through to the E035
            // warning.
            if (!string.IsNullOrEmpty(str)) return str;

            return string.Format(Warnings.E035, hw);
        }

        /// <summary>
        /// Метод для получения префикса прошивки
        /// </summary>
        /// <returns>Префикс прошивки</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetPrefixFromIdentity(ModbusIdentity identity)
        {
            // local copy
            int hw = identity.HwCode;
            long sw = identity.SwCode;

            // prefix 
            string prefix = string.Empty;

            // request
            using (var db = new IContext())
            {
                // find string in table
                var query = db.HWCodes.FirstOrDefault(p => p.Code == identity.HwCode);

                // not null
                if (query != null)
                {
                    // The table prefix is the default; VirtualPrefixes entries with the same
                    // hardware code can replace it.
                    prefix = query.FirmwarePrefix;

                    // and search virtual builtin
                    foreach (var item in Constants.VirtualPrefixes)
                    {
                        // if hw
                        if (item.Item1 == hw)
                        {
                            // if not set
                            if (item.Item2 == -1)
                            {
                                // An entry with -1 as its software code applies to any software
                                // version and stops the search at once.
                                prefix = item.Item3;
                                break;
                            }

                            // if hw code is set as particular
                            if (item.Item2 == sw)
                            {
                                // A software-specific match replaces the prefix but the loop
                                // continues, so a later matching entry wins; e.g. entries (hw, 5,
                                // "A") then (hw, -1, "B") with sw 5 give "B".
                                prefix = item.Item3;
                            }
                        }
                    }

                    return prefix;
                }
            }

            // An unknown hardware code returns empty without consulting VirtualPrefixes, so
            // virtual prefixes need a table row.
            return string.Empty;
        }

        public static string ModbusErrorVerbose(InstrumentManager.Models.Constants.Collections.ModbusError error)
        {
            // Ok maps to a Messages string and every error to a Warnings entry; any value not
            // listed gets the generic Warnings.E.
            switch (error)
            {
                case InstrumentManager.Models.Constants.Collections.ModbusError.Ok: return Messages.Ok;
                case InstrumentManager.Models.Constants.Collections.ModbusError.CommandError: return Warnings.E046;
                case InstrumentManager.Models.Constants.Collections.ModbusError.RequestTimeout: return Warnings.E045;
                case InstrumentManager.Models.Constants.Collections.ModbusError.PortClosed: return Warnings.E005;
                case InstrumentManager.Models.Constants.Collections.ModbusError.Unknown: return Warnings.E049;
                case InstrumentManager.Models.Constants.Collections.ModbusError.WrongAddress: return Warnings.E006;
                case InstrumentManager.Models.Constants.Collections.ModbusError.WrongRegisters: return Warnings.E044;
                case InstrumentManager.Models.Constants.Collections.ModbusError.InternalError: return Warnings.E007;
                case InstrumentManager.Models.Constants.Collections.ModbusError.WrongFunction: return Warnings.E008;
                case InstrumentManager.Models.Constants.Collections.ModbusError.Com: return Warnings.E003;
                case InstrumentManager.Models.Constants.Collections.ModbusError.EEPROMError: return Warnings.E059;
                case InstrumentManager.Models.Constants.Collections.ModbusError.CRC: return Warnings.E004;
                case InstrumentManager.Models.Constants.Collections.ModbusError.Metric: return Warnings.E047;
                case InstrumentManager.Models.Constants.Collections.ModbusError.CmdTimeout: return Warnings.E048;
                default: return Warnings.E;
            }
        }
    }

}
