/*
 * Finds firmware files for a list of customers and plans copies of them into each customer's
 * folder under a normalized name. CopyNewFirmwares then carries out those copies.
 * SearchForNewFirmwares works through the customers passed to the constructor and looks each one
 * up in the static CustomersPaths table. It checks that the customer folder exists, and deletes
 * .mot files there when the folder is larger than 100 MB. It then scans every directory listed for
 * that customer. Each candidate file is validated by CheckFilenamePattern and renamed by
 * RenameFile, and it is kept only if its target does not exist yet.
 */
using InstrumentManager.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace InstrumentManager.ServiceMode
{
    internal class ServiceModeUpdateService
    {
        /// <summary>
        /// These are the firmware family names accepted in file names. CheckFilenamePattern parses
        /// the family part of a name into this enum, ignoring case, and RenameFile gets old and new
        /// names through ToString. Renaming a member therefore changes which files are accepted and
        /// what targets are called. _4DMS has a leading underscore because an identifier cannot
        /// start with a digit, and CheckFilenamePattern retries the parse with "_" prepended so
        /// that "4DMS" still matches.
        /// </summary>
        private enum FwFamilies
        {
            TLB4,
            TLB4ANA,
            TLM8,
            CLM8,
            TLB,
            TLB485,
            TLB485PROFI,
            TLBBus,
            TLS,
            W100,
            W200,
            W200BOX,
            WINOXR,
            WINOXL,
            WDESKR,
            WDESKL,
            WTABR,
            WTABL,
            WLIGHT,
            WINOXBL,
            WINOXBR,
            WINOXBGE,
            WDESKBL,
            WDESKBR,
            WTABBR,
            WTABBL,
            WTABBGE,
            LCB,
            T1,
            T1485,
            T1Bus,
            T2,
            T14C,
            T14CANA,
            T28C,
            WTQ,
            WTQANA,
            WTM,
            WTB,
            WTB485,
            WTBBus,
            WTS,
            PWM,
            PWMBOX,
            WTTLB,
            WTTLB485,
            WTTLBBus,
            WTTLB4,
            WTTLB4ANA,
            WTTLM8,
            _4DMS,
            TLS485,
            WINOXLATEX,
            WINOXRATEX,
            WTS485,
        }

        /// <summary>
        /// Customer names to search, in order. The caller's list reference is kept, so the caller's
        /// later changes are seen by later searches. Each name must match a CustomersPaths key with
        /// exact case.
        /// </summary>
        private List<string> customers;
        /// <summary>
        /// Root firmware folder. It is compared with ServiceModeMethods.SMDefaultPath to decide how
        /// the per-customer folder path is built.
        /// </summary>
        private string fwsPath;

        public ServiceModeUpdateService(List<string> customers, string fwsPath)
        {
            this.customers = customers;
            this.fwsPath = fwsPath;
        }

        /// <summary>
        /// Each table maps a family to the directories scanned for it. Each entry pairs a directory
        /// name with an optional family whose name replaces the key's name in target file names;
        /// null keeps the name. A family listed with two spellings has both directories scanned.
        /// </summary>
        static Dictionary<FwFamilies, List<(string, FwFamilies?)>> JalvotorFwsPath = new Dictionary<FwFamilies, List<(string, FwFamilies?)>>
        {
            { FwFamilies.TLB4, new List<(string, FwFamilies?)> { ("tl-b4", null), ("TLB4", null) } },
            { FwFamilies.TLB4ANA, new List<(string, FwFamilies?)> { ("TL-B4-ANA", null) } },
            { FwFamilies.TLM8, new List<(string, FwFamilies?)> { ("TL-M8", null), ("TLM8", null) } },
            { FwFamilies.CLM8, new List<(string, FwFamilies?)> { ("CL-M8", null), ("CLM8", null) } },
            { FwFamilies.TLB, new List<(string, FwFamilies?)> { ("TL-B", null) } },
            { FwFamilies.TLB485, new List<(string, FwFamilies?)> { ("TL-B485", null) } },
            { FwFamilies.TLB485PROFI, new List<(string, FwFamilies?)> { ("TL-B485-PROFI", null) } },
            { FwFamilies.TLBBus, new List<(string, FwFamilies?)> { ("TL-B-BUS", null) } },
            { FwFamilies.TLS, new List<(string, FwFamilies?)> { ("TL-S", null) } },
            { FwFamilies.W100, new List<(string, FwFamilies?)> { ("W100", null) } },
            { FwFamilies.W200, new List<(string, FwFamilies?)> { ("W200", null) } },
            { FwFamilies.W200BOX, new List<(string, FwFamilies?)> { ("W200_BOX", null) } },
            { FwFamilies.WINOXR, new List<(string, FwFamilies?)> { ("WINOX-R", null) } },
            { FwFamilies.WINOXL, new List<(string, FwFamilies?)> { ("WINOX-L", null) } },
            { FwFamilies.WDESKR, new List<(string, FwFamilies?)> { ("WDESK-R", null) } },
            { FwFamilies.WDESKL, new List<(string, FwFamilies?)> { ("WDESK-L", null) } },
            { FwFamilies.WTABR, new List<(string, FwFamilies?)> { ("WTAB-R", null) } },
            { FwFamilies.WTABL, new List<(string, FwFamilies?)> { ("WTAB-L", null) } },
            { FwFamilies.WLIGHT, new List<(string, FwFamilies?)> { ("W_LIGHT", null) } },
            { FwFamilies.WINOXBL, new List<(string, FwFamilies?)> { ("WINOX-BL", null) } },
            { FwFamilies.WINOXBR, new List<(string, FwFamilies?)> { ("WINOX-BR", null) } },
            { FwFamilies.WINOXBGE, new List<(string, FwFamilies?)> { ("WINOX-BGE", null) } },
            { FwFamilies.WDESKBL, new List<(string, FwFamilies?)> { ("WDESK-BL", null) } },
            { FwFamilies.WDESKBR, new List<(string, FwFamilies?)> { ("WDESK-BR", null) } },
            { FwFamilies.WTABBL, new List<(string, FwFamilies?)> { ("WTAB-BL", null) } },
            { FwFamilies.WTABBR, new List<(string, FwFamilies?)> { ("WTAB-BR", null) } },
            { FwFamilies.WTABBGE, new List<(string, FwFamilies?)> { ("WTAB-BGE", null) } },
            { FwFamilies.LCB, new List<(string, FwFamilies?)> { ("LCB", null) } },
        };

        static Dictionary<FwFamilies, List<(string, FwFamilies?)>> JalnovoFwsPath = new Dictionary<FwFamilies, List<(string, FwFamilies?)>>
        {
            { FwFamilies.T14C, new List<(string, FwFamilies?)> { ("T14C", null), ("T1.4C", null) } },
            { FwFamilies.T14CANA, new List<(string, FwFamilies?)> { ("T1.4C-ANA", null) } },
            { FwFamilies.T28C, new List<(string, FwFamilies?)> { ("T2.8C", null), ("T28C", null) } },
            { FwFamilies.T1, new List<(string, FwFamilies?)> { ("T1-", null) } },
            { FwFamilies.T1485, new List<(string, FwFamilies?)> { ("T1-485", null) } },
            { FwFamilies.T1Bus, new List<(string, FwFamilies?)> { ("T1-Bus", null) } },
            { FwFamilies.T2, new List<(string, FwFamilies?)> { ("T2-", null) } },
        };

        static Dictionary<FwFamilies, List<(string, FwFamilies?)>> AlvodorFwsPath = new Dictionary<FwFamilies, List<(string, FwFamilies?)>>
        {
            { FwFamilies.TLB4, new List<(string, FwFamilies?)> { ("tl_b4", null), ("TLB4", null)} },
            { FwFamilies.TLB4ANA, new List<(string, FwFamilies?)> { ("TL-B4-ANA", null) } },
            { FwFamilies.TLM8, new List<(string, FwFamilies?)> { ("TL_M8", null), ("TLM8", null) } },
        };

        static Dictionary<FwFamilies, List<(string, FwFamilies?)>> TorrelorFwsPath = new Dictionary<FwFamilies, List<(string, FwFamilies?)>>
        {
            { FwFamilies.TLM8, new List<(string, FwFamilies?)> { ("TL_M8", null), ("TL-M8", null) } },
            { FwFamilies.TLB, new List<(string, FwFamilies?)> { ("TL-B", null) } },
        };

        static Dictionary<FwFamilies, List<(string, FwFamilies?)>> RalrotraFwsPath = new Dictionary<FwFamilies, List<(string, FwFamilies?)>>
        {
            { FwFamilies.CLM8, new List<(string, FwFamilies?)> { ("CL-M8", null) } },
        };

        /// <summary>
        /// This is the one table whose entries carry a new family, so Synelio files are renamed.
        /// For example, a file named TLM8_10523.mot found in TL-M8 gets the target WTM_10523.mot.
        /// </summary>
        static Dictionary<FwFamilies, List<(string, FwFamilies?)>> SynelioFwsPath = new Dictionary<FwFamilies, List<(string, FwFamilies?)>>
        {
            { FwFamilies.TLB4, new List<(string, FwFamilies?)> { ("TL-B4", FwFamilies.WTQ), ("TLB4", FwFamilies.WTQ) } },
            { FwFamilies.TLB4ANA, new List<(string, FwFamilies?)> { ("TL-B4-ANA", FwFamilies.WTQANA) } },
            { FwFamilies.TLM8, new List<(string, FwFamilies?)> { ("TL-M8", FwFamilies.WTM), ("TLM8", FwFamilies.WTM) } },
            { FwFamilies.TLB, new List<(string, FwFamilies?)> { ("TL-B", FwFamilies.WTB) } },
            { FwFamilies.TLB485, new List<(string, FwFamilies?)> { ("TL-B485", FwFamilies.WTB485) } },
            { FwFamilies.TLBBus, new List<(string, FwFamilies?)> { ("TL-B-BUS", FwFamilies.WTBBus) } },
            { FwFamilies.TLS, new List<(string, FwFamilies?)> { ("TL-S", FwFamilies.WTS) } },
            { FwFamilies.W200, new List<(string, FwFamilies?)> { ("W200", FwFamilies.PWM) } },
            { FwFamilies.W200BOX, new List<(string, FwFamilies?)> { ("W200_BOX", FwFamilies.PWMBOX) } },
        };

        static Dictionary<FwFamilies, List<(string, FwFamilies?)>> CyberiaFwsPath = new Dictionary<FwFamilies, List<(string, FwFamilies?)>>
        {
            { FwFamilies.WTTLB, new List<(string, FwFamilies?)> { ("TL-B", null) } },
            { FwFamilies.WTTLB485, new List<(string, FwFamilies?)> { ("TL-B485", null) } },
            { FwFamilies.WTTLBBus, new List<(string, FwFamilies?)> { ("TL-B-Bus", null) } },
            { FwFamilies.WTTLB4, new List<(string, FwFamilies?)> { ("TL-B4", null), ("TLB4", null) } },
            { FwFamilies.WTTLB4ANA, new List<(string, FwFamilies?)> { ("TL-B4-ANA", null) } },
            { FwFamilies.WTTLM8, new List<(string, FwFamilies?)> { ("TL-M8", null), ("TLM8", null) } },
            { FwFamilies.CLM8, new List<(string, FwFamilies?)> { ("CL-M8", null), ("CLM8", null) } },
        };

        static Dictionary<FwFamilies, List<(string, FwFamilies?)>> MelsatixFwsPath = new Dictionary<FwFamilies, List<(string, FwFamilies?)>>
        {
            { FwFamilies._4DMS, new List<(string, FwFamilies?)> { ("4DMS", null) } },
        };

        /// <summary>
        /// Keys are matched with the default case-sensitive comparer, so a customer name must match
        /// its spelling here exactly. Talbenor reuses the Jalvotor table.
        /// </summary>
        static Dictionary<string, Dictionary<FwFamilies, List<(string, FwFamilies?)>>> CustomersPaths = new Dictionary<string, Dictionary<FwFamilies, List<(string, FwFamilies?)>>>
        {
            { "Jalvotor", JalvotorFwsPath },
            { "Talbenor", JalvotorFwsPath },
            { "Jalnovo", JalnovoFwsPath },
            { "Alvodor", AlvodorFwsPath },
            { "Torrelor", TorrelorFwsPath },
            { "Ralrotra", RalrotraFwsPath },
            { "Synelio", SynelioFwsPath },
            { "Cyberia", CyberiaFwsPath },
            { "Melsatix", MelsatixFwsPath },
        };

        /// <summary>
        /// Checks a file name, without its extension, against the forms family_version and
        /// family_customer_version. It returns true or throws an exception whose message names the
        /// first rule broken, and the caller logs that message and skips the file. The family is
        /// checked against the whole enum, not against the table key under which the directory was
        /// listed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool CheckFilenamePattern(string fileName, string customerName)
        {
            string? fwFamilyName = "";
            string? version = "";

            string[] fileNameParsed = fileName.Split('_');
            // "TLB4_10523" splits into two parts and "TLB4_Jalvotor_10523" into three.
            // "TLB4_X_Y_10523" gives four parts and is rejected, as is a name with no underscore.
            if (fileNameParsed.Length < 2 || fileNameParsed.Length > 3)
            {
                throw new Exception("FW file name (without extension) should have 1 or 2 [_] to split FW family, customer and version");
            }

            // In the three-part form the customer is compared ignoring case, so
            // "tlb4_JALVOTOR_10523" passes for customer Jalvotor. The two-part form gets no
            // customer check.
            if (fileNameParsed.Length == 3)
            {
                string? fileCustomerName = fileNameParsed[1];
                if (!fileCustomerName.Equals(customerName, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception($"FW file should belong to customer {customerName} but belongs to {fileCustomerName}");
                }

                fwFamilyName = fileNameParsed[0];
                version = fileNameParsed[2];
            }
            else
            {
                fwFamilyName = fileNameParsed[0];
                version = fileNameParsed[1];
            }

            // The family part must be an enum member name, with or without its leading underscore,
            // compared ignoring case (e.g. "TLB4").
            // The library directory name (e.g. "tl-b4") does not count.
            if (!Enum.TryParse(fwFamilyName, true, out FwFamilies family) && !Enum.TryParse("_" + fwFamilyName, true, out family))
            {
                throw new Exception($"Customer's FW family ({fwFamilyName}) should match an enum value");
            }

            // The version is checked by position: digit 0, then digits 1-2, then digits 3-4. A
            // version shorter than five characters makes Substring throw, and that exception is
            // rethrown with the format message. Characters after the fifth are not checked.
            // Example: "TLB4_Jalvotor_10523" gives family TLB4, customer Jalvotor and version
            // parts 1, 05, 23.
            try
            {
                int.Parse(version.Substring(0, 1));
                int.Parse(version.Substring(1, 2));
                int.Parse(version.Substring(3, 2));
            }
            catch (Exception)
            {
                throw new Exception("FW file version must be formatted as NddYY with only digits");
            }

            return true;
        }

        /// <summary>
        /// Builds the target file name from a name that still has its extension, so the last part
        /// holds the version and extension together. The customer part of a three-part name is
        /// dropped: "TLB4_Jalvotor_10523.mot" becomes "TLB4_10523.mot". It expects a name that has
        /// passed CheckFilenamePattern, because a name with no underscore makes fileNameParsed[1]
        /// throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string RenameFile(string oldFilename, string oldFwFamilyName, string newFwFamilyName)
        {
            string fileName = "";
            string fileParam = "";

            var fileNameParsed = oldFilename.Split('_');
            // With two parts and no new family, concatenating would rebuild the same name, so the
            // input is returned as is. For example, "TLB4_10523.mot" stays "TLB4_10523.mot".
            if (fileNameParsed.Length == 2 && string.IsNullOrEmpty(newFwFamilyName))
            {
                return oldFilename;
            }
            else if (fileNameParsed.Length == 3)
            {
                fileName = fileNameParsed[0];
                fileParam = fileNameParsed[2];
            }
            else
            {
                fileName = fileNameParsed[0];
                fileParam = fileNameParsed[1];
            }

            // oldFwFamilyName is the table key, not the name read from the file. Replace is
            // case-sensitive and changes every occurrence. Example: "TLB4_Synelio_10523.mot" with
            // TLB4 -> WTQ gives "WTQ_10523.mot".
            if (!string.IsNullOrEmpty(newFwFamilyName))
            {
                fileName = fileName.Replace(oldFwFamilyName, newFwFamilyName);
            }

            return fileName + "_" + fileParam;
        }

        /// <summary>
        /// Returns (customer, source file, target file) for each firmware that still needs copying.
        /// Apart from the deletions made by the size check, it changes nothing on disk. An
        /// unregistered customer or a missing customer folder throws, and results gathered for
        /// earlier customers are lost. A missing family directory or a badly named file is only
        /// logged and skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<(string, FileInfo, FileInfo)> SearchForNewFirmwares()
        {
            List<(string, FileInfo, FileInfo)> newFirmwares = new List<(string, FileInfo, FileInfo)>();

            Serilog.Log.ForContext<ServiceModeUpdateService>().Information("");
            Serilog.Log.ForContext<ServiceModeUpdateService>().Information("NEW FIRMWARES SEARCH");
            foreach (var customer in customers)
            {
                Serilog.Log.ForContext<ServiceModeUpdateService>().Information($"Searching firmwares for customer {customer}");

                if (!CustomersPaths.ContainsKey(customer))
                {
                    throw new Exception($"Directory for customer [{customer}] was not registered in [SearchForNewFirmwares]");
                }

                string customerFwsPath;

                // When fwsPath equals the default path, the folder is fwsPath/customer. Otherwise
                // the default path is appended under the customer, giving
                // fwsPath/customer/SMDefaultPath.
                if (fwsPath.Equals(ServiceModeMethods.SMDefaultPath))
                {
                    customerFwsPath = Path.Combine(fwsPath, customer);
                }
                else
                {
                    customerFwsPath = Path.Combine(fwsPath, customer, ServiceModeMethods.SMDefaultPath);
                }

                if (!Directory.Exists(customerFwsPath))
                {
                    throw new Exception($"Directory for customer couldn't be found in path [{customerFwsPath}]");
                }

                CustomersPaths.TryGetValue(customer, out var customerPaths);

                // This runs before the scan. Any .mot targets it deletes from the customer folder
                // then fail the File.Exists check below, so they are listed for copying again.
                CustomerFolderSizeCheck(customer, customerFwsPath);

                foreach (var currentFwFamillyPath in customerPaths!)
                {
                    foreach (var (fwFamilyPath, possibleNewFwFamilyName) in currentFwFamillyPath.Value)
                    {
                        // The directory name is used as given, so Directory.Exists and GetFiles
                        // resolve it relative to the process's current directory, not to
                        // customerFwsPath.
                        if (!Directory.Exists(fwFamilyPath))
                        {
                            Serilog.Log.ForContext<ServiceModeUpdateService>().Information($"{currentFwFamillyPath.Key} FW directory ({fwFamilyPath}) does not exist");
                            continue;
                        }

                        // Only the top level of the directory is scanned. Path.GetExtension keeps
                        // the dot and Contains compares ordinally, so "a.mot" is kept while
                        // "a.MOT" and "a.bin" are not.
                        var currentFirmwareFiles = Directory.GetFiles(fwFamilyPath, "*", SearchOption.TopDirectoryOnly)
                            .Where(file => new string[] { ".mot", ".wtp", ".smb" }.Contains(Path.GetExtension(file)))
                            .ToList();
                        foreach (var file in currentFirmwareFiles)
                        {
                            var oldFirmwareFilename = Path.GetFileName(file);
                            var oldFirmwareFilenameWithoutExtension = Path.GetFileNameWithoutExtension(file);

                            try
                            {
                                CheckFilenamePattern(oldFirmwareFilenameWithoutExtension, customer);
                            }
                            catch (Exception ex)
                            {
                                // The doubled braces leave {Reason} in the Serilog message
                                // template, and it is filled from ex.Message as a structured
                                // property.
                                Serilog.Log.ForContext<ServiceModeUpdateService>().Information($"Could not update firmware [{oldFirmwareFilenameWithoutExtension}] because [{{Reason}}]", ex.Message);
                                continue;
                            }

                            // The table key is passed as the old family name, so for Synelio a
                            // file under the TLB4 key named TLB4_... becomes WTQ_... When the new
                            // family is null, the ?. operator passes null and the name only loses
                            // its customer part.
                            var newFirmwareFilename = RenameFile(oldFirmwareFilename, currentFwFamillyPath.Key.ToString(), possibleNewFwFamilyName?.ToString());

                            // Targets are placed directly in the customer folder, not in a
                            // per-family subfolder.
                            var newFullFwFilePath = Path.Combine(customerFwsPath, newFirmwareFilename);

                            // A target that already exists is skipped, so after a copy a repeated
                            // search no longer lists that file. Two scanned directories holding
                            // the same file name can still produce the same target twice within
                            // one search.
                            if (File.Exists(newFullFwFilePath))
                            {
                                continue;
                            }

                            newFirmwares.Add((customer, new FileInfo(file), new FileInfo(newFullFwFilePath)));
                        }
                    }
                }
            }
            return newFirmwares;
        }

        /// <summary>
        /// Copies each planned source to its target. A FileInfo reads its Exists state on first
        /// access, which happens here. So when two entries share a target, the first copy makes the
        /// later entry's Exists true and that entry is skipped. A target that appears by other
        /// means between the check and the copy makes File.Copy throw, since overwrite is not
        /// requested, and the remaining entries are not copied.
        /// </summary>
        public void CopyNewFirmwares(List<(string, FileInfo, FileInfo)> newFirmwares)
        {
            foreach (var (customerName, oldFwFile, newFwFile) in newFirmwares)
            {
                if (newFwFile.Exists)
                {
                    continue;
                }

                File.Copy(oldFwFile.FullName, newFwFile.FullName);
            }
        }

        /// <summary>
        /// Sums the sizes of all files under the customer folder, subfolders included. Above
        /// 104857600 bytes (100 × 1024 × 1024) it deletes every .mot file in that tree and leaves
        /// files with other extensions. The total is not measured again afterwards, so the folder
        /// can remain over the limit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CustomerFolderSizeCheck(string customer, string customerFwsPath)
        {
            DirectoryInfo info = new DirectoryInfo(customerFwsPath);
            FileInfo[] files = info.GetFiles("*", SearchOption.AllDirectories);
            long size = 0;
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo fileInfo = files[i];
                size += fileInfo.Length;
            }

            // A folder of exactly 104857600 bytes still counts as within the limit.
            if (size <= 104857600) // 100MB
            {
                return;
            }

            Serilog.Log.ForContext<ApplicationModel>().Information($"Firmware folder for customer [{customer}] with size [{size}] ");
            // The first Delete that fails ends the loop and leaves the later files in place. The
            // error is logged and not rethrown, so the search continues for this customer.
            try
            {
                files = info.GetFiles("*.mot", SearchOption.AllDirectories);
                for (int i = 0; i < files.Length; i++)
                {
                    files[i].Delete();
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.ForContext<ApplicationModel>().Error(ex, ex.Message);
            }
        }
    }
}
