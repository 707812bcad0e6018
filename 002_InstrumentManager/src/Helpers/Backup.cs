/*
 * Saves and restores the application's data as a zip archive, staged through the temporary folder
 * at Constants.Paths.TempBackup. SaveBackup asks for a destination, and CreateBackupFile then
 * empties the staging folder, copies the profiles database to its root and each of three data
 * folders into same-named subfolders, zips it and deletes it. RestoreBackup works in order:
 * ReadBackupFile picks an archive, asks for confirmation and extracts it, CheckBackupContent
 * requires Profiles.db, MoveBackupFiles puts the files in place, and finally the database is
 * reloaded. Every step shares the staging folder, and ClearBackupDirectory resets it before each
 * use.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using Microsoft.Win32;
using Serilog;
using Constants = InstrumentManager.Models.Constants;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Holds only static methods and keeps no state of its own; the staging folder on disk is what
    /// links the steps.
    /// </summary>
    public class Backup
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SaveBackup()
        {
            // The time format uses hyphens because colons are not allowed in Windows file names,
            // so 14:05 becomes "14-05" in the suggested name.
            var saveDlg = new SaveFileDialog
            {
                RestoreDirectory = true,
                Title = Messages.Save,
                DefaultExt = ".backup",
                Filter = Warnings.I005,
                FileName = $@"{Warnings.I018}{DateTime.Now.ToString(@"yyyy-MM-dd HH-mm")}"
            };

            // The loop body returns at once, so this acts as a single check: a cancelled or closed
            // dialog (false or null) ends the save with false.
            while (saveDlg.ShowDialog() != true)
            {
                return false;
            }

            // CreateBackupFile shows its own success or error message, so the caller only needs
            // the result.
            return CreateBackupFile(saveDlg.FileName);
        }

        public static bool RestoreBackup()
        {
            // Cancelling or a failed extraction stops here, and ReadBackupFile has already shown
            // any error.
            if (!ReadBackupFile())
            {
                return false;
            }

            if (CheckBackupContent())
            {
                if (!MoveBackupFiles())
                {
                    return false;
                }

                // This runs only after the files are in place, so the reload reads the restored
                // database.
                new ProfilesViewModel().RetrieveDatabase();
                return true;
            }

            // An archive without Profiles.db is thrown away without touching current data and
            // without a message here.
            ClearBackupDirectory();
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CreateBackupFile(string fileName)
        {
            try
            {
                // File.Copy without overwrite throws if the target exists, so leftovers from an
                // earlier run are removed first.
                ClearBackupDirectory();

                //Create a temporal directory to compress
                Directory.CreateDirectory(Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.ConfigFiles)));
                // Each subfolder takes the last segment of its source path, and MoveBackupFiles
                // builds the same names to find them again.
                Directory.CreateDirectory(Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.ProfileImages)));
                Directory.CreateDirectory(Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.RestoreDataFiles)));
                // The database goes to the archive root under a fixed name, and restore looks
                // for that name inside the temp folder, so the two must name the
                // same entry.
                File.Copy(Constants.Paths.ProfilesDb, Path.Combine(Constants.Paths.TempBackup, "Profiles.db"));


                //Copy configuration files
                foreach (var fileInfo in Directory.GetFiles(Constants.Paths.ConfigFiles)
                    .Select(p => new FileInfo(p)))
                {
                    // Directory.GetFiles lists only top-level files, so subfolders inside these
                    // sources are not backed up.
                    File.Copy(fileInfo.FullName, Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.ConfigFiles), fileInfo.Name));
                }

                // Copy profiles' images files
                foreach (var fileInfo in Directory.GetFiles(Constants.Paths.ProfileImages)
                    .Select(p => new FileInfo(p)))
                {
                    File.Copy(fileInfo.FullName, Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.ProfileImages), fileInfo.Name));
                }

                // Copy dataStorage files
                foreach (var fileInfo in Directory.GetFiles(Constants.Paths.RestoreDataFiles)
                    .Select(p => new FileInfo(p)))
                {
                    File.Copy(fileInfo.FullName, Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.RestoreDataFiles), fileInfo.Name));
                }

                //Delete previous file if exists
                File.Delete(fileName);

                //Zip into a backup file
                ZipFile.CreateFromDirectory(Constants.Paths.TempBackup, fileName, CompressionLevel.Fastest, false);
                // On an exception this deletion is skipped, and the staging folder stays until the
                // next ClearBackupDirectory call.
                Directory.Delete(Constants.Paths.TempBackup, true);
            }
            catch (Exception e)
            {
                // Any failure while copying or zipping ends here: it is logged, an error is shown
                // and false is returned.
                Log.ForContext<Backup>().Error(e, $@"Unable to save profiles db");
                IMUtilities.ShowMessageError(Warnings.E056);
                return false;
            }

            IMUtilities.ShowMessage(Warnings.I013);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ReadBackupFile()
        {
            var openDlg = new OpenFileDialog
            {
                RestoreDirectory = true,
                Title = Messages.Open,
                Filter = Warnings.I005,
                Multiselect = false
            };

            while (openDlg.ShowDialog() != true)
            {
                return false;
            }

            var fileName = openDlg.FileName;

            // Restoring overwrites current data, so any answer other than Yes cancels before the
            // staging folder is touched.
            if (IMUtilities.ShowMessage(Warnings.I071, Warnings.I015, Messages.menu_Import, Messages.Cancel, null, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return false;
            }

            try
            {
                ClearBackupDirectory();
                // ExtractToDirectory throws if an entry would overwrite an existing file, which is
                // why the folder is emptied first; a corrupt archive also lands in the catch.
                ZipFile.ExtractToDirectory(fileName, Constants.Paths.TempBackup);
            }
            catch
            {
                IMUtilities.ShowMessageError(Warnings.E026);
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckBackupContent()
        {
            // Only the database is required; the three subfolders are optional and each is checked
            // in MoveBackupFiles.
            if (!File.Exists(Path.Combine(Constants.Paths.TempBackup, "Profiles.db")))
            {
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool MoveBackupFiles()
        {
            try
            {
                //Move default DB
                File.Delete(Constants.Paths.ProfilesDb);
                // File.Move does not overwrite, so the current database is deleted just before.
                File.Move(Path.Combine(Constants.Paths.TempBackup, "Profiles.db"), Constants.Paths.ProfilesDb);

                //Config files
                if (Directory.Exists(Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.ConfigFiles))))
                {
                    // Directory.Move needs a destination that does not exist, so the current
                    // folder is removed first; a folder missing from the archive leaves the
                    // current one unchanged.
                    Directory.Delete(Constants.Paths.ConfigFiles, true);
                    Directory.Move(Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.ConfigFiles)),
                        Constants.Paths.ConfigFiles);
                }

                //Profile images
                if (Directory.Exists(Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.ProfileImages))))
                {
                    Directory.Delete(Constants.Paths.ProfileImages, true);
                    Directory.Move(Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.ProfileImages)),
                        Constants.Paths.ProfileImages);
                }

                //restore Data Files
                RestoreFunctions.CheckRestoreDirectory();

                // Restore data files are merged rather than replaced: a file that already exists
                // is kept and only logged, and only missing names are copied in.
                if (Directory.Exists(Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.RestoreDataFiles))))
                {
                    foreach (var fileInfo in Directory.GetFiles(Path.Combine(Constants.Paths.TempBackup, Path.GetFileName(Constants.Paths.RestoreDataFiles)))
                        .Select(p => new FileInfo(p)))
                    {
                        if (new FileInfo(Path.Combine(Constants.Paths.RestoreDataFiles, fileInfo.Name)).Exists)
                        {
                            Log.ForContext<Backup>().Warning($@"Restored File: " + fileInfo.Name + ")");
                        }
                        else
                        {
                            File.Copy(fileInfo.FullName, Path.Combine(Constants.Paths.RestoreDataFiles, fileInfo.Name));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and return false without a message; the finally block still
                // empties the temp folder.
                Log.ForContext<Backup>().Error(e, $@"Unable to restore backup files");
                return false;
            }
            finally
            {
                // Runs on success and on failure, including after the catch returns false, so
                // restored or partial content never stays in staging.
                ClearBackupDirectory();
            }

            return true;
        }

        /// <summary>
        /// Deletes the staging folder recursively when it exists and always recreates it empty,
        /// giving each save or restore a clean start.
        /// </summary>
        public static void ClearBackupDirectory()
        {
            if (Directory.Exists(Constants.Paths.TempBackup))
            {
                Directory.Delete(Constants.Paths.TempBackup, true);
            }
            Directory.CreateDirectory(Constants.Paths.TempBackup);
        }
    }
}
