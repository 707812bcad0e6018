/*
 * Resolves where service-mode firmware lives: the folder from user settings, or an app-data
 * default when that setting is null or empty. Customer folders are the subdirectories of the
 * firmware folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace InstrumentManager.ServiceMode
{
    internal static class ServiceModeMethods
    {
        public static string SMDefaultPath = Models.Constants.Paths.BaseAppData;
        
        public static string GetFwFolder()
        {
            string? folder = Properties.Settings.Default.ServiceModeFWFolder;
            if (!String.IsNullOrEmpty(folder))
            {
                return folder;
            }
            return SMDefaultPath;

        }

        public static string GetActiveCustomerFolderPath()
        {
            string selectedCustomer;
            string? fwFolder = Properties.Settings.Default.ServiceModeFWFolder;

            if (!String.IsNullOrEmpty(fwFolder))
            {
                selectedCustomer = Properties.Settings.Default.ServiceModeSelectedCustomer ?? string.Empty;
 
                // With no selected customer, combining with an empty string yields the firmware
                // folder itself.
                return Path.Combine(fwFolder, selectedCustomer);
            }
            // The default path is returned without any customer subfolder.
            return SMDefaultPath;
            
        }
        
        public static List<string> GetAvailableCustomers(string FwFolder)
        {
            var directoryInfo = new DirectoryInfo(FwFolder);
            // Lists only immediate subdirectory names; a missing folder makes GetDirectories
            // throw.
            return directoryInfo.GetDirectories().Select(p => p.Name).ToList();
        }
    }
}
