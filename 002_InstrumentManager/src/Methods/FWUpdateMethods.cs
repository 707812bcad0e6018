/*
 * Scans a firmware folder for the newest file meant for an instrument, records the result on its
 * identity, and checks a file's trailing CRC. The two shorter overloads pass through to the
 * three-argument method with no version lock. That method clears the identity's update fields,
 * then walks the matching files, keeping the highest version that beats the current firmware and
 * stays within the lock. CheckCRC compares a CRC-16 of a file's body with its last two bytes.
 */
using System;
using System.Linq;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using System.IO;
using InstrumentManager.Properties;
using System.Runtime.CompilerServices;
using System.Windows;

namespace InstrumentManager.Methods
{
    class FWUpdateMethods
    {
        /// <summary>
        /// Näiden avulla määritetään onko päivityksen oletettu sovellus
        /// </summary>
        public static void ComputeHigherFirmwareUpdate(ModbusIdentity newIdentity)
        {
            // Uses the default firmware folder and no version lock.
            ComputeHigherFirmwareUpdate(newIdentity, null, Paths.Fws);
        }
        public static void ComputeHigherFirmwareUpdate(ModbusIdentity newIdentity, string fwFolder)
        {
            ComputeHigherFirmwareUpdate(newIdentity, null, fwFolder);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static void ComputeHigherFirmwareUpdate(ModbusIdentity newIdentity, Version versionLock,string fwFolder)
        {
            //Laskee onko päivityksen pohjana oleva softa
            Version maxAppVersionV;
            maxAppVersionV = new Version();

            // Resetting first means an identity with no newer file ends with no update and null
            // version and file.
            newIdentity.HasFirmwareUpdate = false;
            newIdentity.HigherFirmwareVersion = null;
            newIdentity.HigherFirmwareFile = null;

            string firmwarePrefix = newIdentity.InstrumentFirmwarePrefix;
            // A file is a candidate only if the part of its name before the first underscore
            // equals the instrument prefix; a name without an underscore is compared whole.
            var files = Directory.GetFiles(fwFolder)
                .Where(p => Path.GetFileNameWithoutExtension(p).Split('_')[0] == firmwarePrefix);
            foreach (string file in files)
            {
                var parts = Path.GetFileNameWithoutExtension(file).Split('_');
                string versionPart = parts.Length > 1 ? parts[1] : null;
                if (versionPart == null) continue;
                if (versionPart.Length <= 4) continue;

                Version version;
                // The last four digits become two two-digit fields, so "10203" becomes "1.0203"
                // and then "1.02.03", parsed as 1.2.3.
                string versionText = versionPart
                    .Insert(versionPart.Length - 4, ".")
                    .Insert(versionPart.Length - 1, ".");
                if (!Version.TryParse(versionText, out version)) continue;
                if (!(version > newIdentity.FirmwareVersion)) continue;

                // The running maximum starts at 0.0, so the first newer file is taken; with a
                // lock, versions above the lock are skipped.
                bool isHigher = (versionLock == null && version > maxAppVersionV)
                    || (versionLock != null && version > maxAppVersionV && version <= versionLock);
                if (!isHigher) continue;

                maxAppVersionV = version;
                newIdentity.HasFirmwareUpdate = true;
                newIdentity.HigherFirmwareVersion = version.VersionToString();

                if (IMUtilities.TypeFromCode(newIdentity.HwCode) == HwType.Multichannel)
                {
                    Version minVersion;
                    if (Version.TryParse("", out minVersion) && minVersion > newIdentity.FirmwareVersion)
                    {
                        newIdentity.HigherFirmwareFile = Path.ChangeExtension(file, "");
                        continue;
                    }
                }

                newIdentity.HigherFirmwareFile = file;
            }
        }

        public static bool CheckCRC(string fileName)
        {
            var data = File.ReadAllBytes(fileName);
            // A file shorter than two bytes cannot hold a checksum and fails.
            if (data.Length < 2) return false;
            var crc = CalcHelper.CalcCRC16(data.Take(data.Length - 2).ToArray());
            // The last two bytes are read as a signed 16-bit value in the platform's byte order.
            var tar = BitConverter.ToInt16(data, data.Length - 2);
            return crc == tar;
        }
    }
}
