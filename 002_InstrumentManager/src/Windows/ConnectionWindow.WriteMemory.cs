/*
 * Writes the current configuration to a connected instrument. It reads the device's full memory
 * through the sectors manager and checks the selected options. It then merges the current
 * configuration, migrated if asked, into the read sectors and writes them back. If a metric
 * parameter changed on a legal instrument, the write needs device qualification, sometimes after a
 * login dialog. After a successful memory write, each shown tab with a custom upload interface is
 * uploaded, migrated and possibly downloaded again, with progress sent to the view model; the
 * first failing step returns ERROR, otherwise MIGRATED or UPLOADED.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using InstrumentManager.Services;
using MoreLinq;
using Serilog;
using static InstrumentManager.Helpers.PasswordHelper;


namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow
    {
        public async Task<UploadResult> Upload(Instrument instrument, SectorsManager sectorsManager, bool overwriteAll = true, bool migrate = false)
        {
            // The target instrument takes the opened instrument's tabs before any memory read or
            // parsing.
            instrument.Tabs = model.OpenedInstrument.Tabs;

            // A null result means the read failed, so the method returns before anything is parsed
            // or written.
            var sectors = await sectorsManager.ReadFullMemoryAsync(instrument, false);
            if (sectors == null)
            {
                return UploadResult.ERROR;
            }

            if (!CheckOptionsForWriting(model.OpenedInstrument, Parser.GetSelectedOptions(instrument, sectors.AllTags)))
            {
                return UploadResult.ERROR;
            }

            if (migrate)
            {
                var parsedParameters = parameterHelper.GetParameterIntDictionary();

                // When the migration service returns null, the sectors are built from the current
                // configuration exactly as in the non-migrating branch.
                var modifications = ConfMigrationService.Instance.UpgradeConfiguration(instrument, parsedParameters, sectors.AllTags, false);
                if (modifications != null)
                    sectors.Sectors = parser.WriteConfTagsToSectors(modifications, sectors.Sectors, overwriteAll);
                else
                    sectors.Sectors = parser.CurrentConfToSectors(sectors.Sectors, overwriteAll);
            }
            else
            {
                sectors.Sectors = parser.CurrentConfToSectors(sectors.Sectors, overwriteAll);
            }

            var canWrite = true;

            // Authorization is only needed for a legal selection where at least one sector reports
            // a changed metric parameter; otherwise canWrite stays true.
            if (instrument.SelectedIsLegal && sectors.Sectors.Any(p => p.MetricParameterChanged))
            {
                // Already authenticated in software, so only qualification on the device is
                // needed.
                if (!passwordHelper.IsNotSwAuthenticated)
                {
                    if (!await passwordHelper.QualifyOnDevice(instrument))
                    {
                        IMUtilities.ShowMessageError(Warnings.E038);
                        canWrite = false;
                    }
                }
                else
                {
                    IMUtilities.ShowMessage(Warnings.I055, Warnings.I, null, null, null, MessageBoxImage.Exclamation);

                    // With password login permitted, the user gets a login dialog; still being
                    // unauthenticated afterwards refuses the write, otherwise device qualification
                    // follows.
                    if (instrument.SelectedApproval.PasswordLoginPermitted)
                    {
                        new AuthenticationWindow().ShowDialog();

                        if (passwordHelper.IsNotSwAuthenticated)
                        {
                            IMUtilities.ShowMessageError(Warnings.E038);
                            canWrite = false;
                        }
                        else if (!await passwordHelper.QualifyOnDevice(instrument))
                        {
                            IMUtilities.ShowMessageError(Warnings.E038);
                            canWrite = false;
                        }
                    }
                    else if (!await passwordHelper.QualifyOnDevice(instrument))
                    {
                        IMUtilities.ShowMessageError(Warnings.E038);
                        canWrite = false;
                    }
                }
            }

            var rawSectors = parser.GenerateRawSectors(sectors.Sectors);
            // A refused authorization has already shown E038, so the method returns ERROR without
            // writing.
            if (!canWrite)
            {
                return UploadResult.ERROR;
            }

            var errorCode = await sectorsManager.WriteFullMemoryAsync(instrument, rawSectors).ConfigureAwait(true);

            // DownloadedSectors gets the merged sectors before the error code is checked, so it
            // holds them even when the write reports a non-zero code.
            model.OpenedInstrument.DownloadedSectors = new SectorsCollection()
            {
                Sectors = sectors.Sectors
            };

            if (errorCode != 0)
            {
                return UploadResult.ERROR;
            }

            var result = true;

            var customTabs = model.OpenedInstrument.Tabs.Where(t =>
                t.CustomUploadInterface != null && t.ShouldBeShown);
            
            // After one tab fails, the loop still visits the remaining tabs but skips them with
            // continue, and the method then returns ERROR.
            foreach (var tab in customTabs)
            {
                if (!result)
                    continue;

                // The parameters are captured before Upload so the migration can compare values
                // from before and after the tab's upload.
                dynamic oldParameters = null;
                if (migrate)
                    oldParameters = ((ICustomTabParameters)tab.CustomUploadInterface).GetParametersValue();

                tab.CustomUploadInterface.Instrument = instrument;

                // Removing the handler before adding it keeps exactly one subscription per tab
                // when Upload runs more than once.
                tab.CustomUploadInterface.ProgressChangedRequest -= OnCustomTabProgressChanged;
                tab.CustomUploadInterface.ProgressChangedRequest += OnCustomTabProgressChanged;

                result = await tab.CustomUploadInterface.Upload();
                if (!result)
                    continue;

                if (migrate)
                {
                    dynamic newParameters = ((ICustomTabParameters)tab.CustomUploadInterface).GetParametersValue();
                    var migratedParameters = ConfMigrationService.Instance.UpgradeCustomConfiguration(instrument, oldParameters, newParameters);
                    ((ICustomTabParameters)tab.CustomUploadInterface).SetParametersValue(migratedParameters);
                }

                // For AutoUpload tabs, the result of Download(false) becomes the tab's result.
                if (tab.CustomUploadInterface.AutoUpload)
                    result = await tab.CustomUploadInterface.Download(false);
            }

            if (!result)
            {
                return UploadResult.ERROR;
            }

            Log.ForContext<ConnectionWindow>().Information("Configuration file has been migrated!");
            IMUtilities.ShowMessage(Warnings.I016, Warnings.I016);

            // Only managers get this prompt; on Yes, command 9999 is sent with a 60 second
            // timeout, and its reply is not inspected.
            if (PasswordHelper.Instance.IsManager)
            {
                if (IMUtilities.ShowMessage("Fabriksinključitev?", Warnings.I015, Messages.Yes, Messages.No) ==
                    MessageBoxResult.Yes)
                {
                    var cmd = await modbusHelper
                        .SendCommandAsync(instrument.Serialport, 9999, false, timeoutMilliseconds: 60000, innerDelay: 50);
                }
            }
            
            if (migrate)
            {
                return UploadResult.MIGRATED;
            }

            return UploadResult.UPLOADED;
        }

        /// <summary>
        /// Only ProgressEventArgs update the progress; event arguments of any other type are
        /// ignored.
        /// </summary>
        private void OnCustomTabProgressChanged(object o, EventArgs ea)
        {
            if (ea is ProgressEventArgs progressEventArgs)
                viewModel.CurrentProgress = progressEventArgs.CurrentValue;
        }
    }
}
