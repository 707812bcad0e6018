/*
 * Writes a configuration into an instrument over Modbus, driven by two buttons.
 * UploadConfigToInstrument opens the port and writes each tab's current values. In migration mode
 * it then rewrites the writable sectors it read from the instrument before the tab writes, either
 * as read (overwrite all) or after updating them from the tabs' CRCs. MigrateWithFile_Click always
 * migrates without overwriting all, while UploadButton_Click takes both choices from the checked
 * radio button's tag. Both handlers ask the user to confirm and set ActiveInstrument for the call,
 * and the upload's finally block closes the port.
 */
using InstrumentManager.CustomMessageBox;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static InstrumentManager.Models.Constants.Collections;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Window to manage connection and update proccess 
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        /// <summary>
        /// Upload a configuration file into instrument flash
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="sectorsManager"></param>
        /// <param name="migrate"></param>
        /// <param name="overwriteAll"></param>
        /// <returns></returns>
        public async Task<UploadResult> UploadConfigToInstrument(Instrument instrument, SectorsManager sectorsManager, bool migrate, bool overwriteAll)
        {
            // Holds the sectors read before the tab writes. It stays null when migrate is false,
            // and the migration branches below check for that.
            List<Sector> result = null;

            try
            {
                bool isConnected = await modbusHelper.Open(instrument.Serialport, false);

                if (!isConnected)
                {
                    IMUtilities.ShowMessageError( string.Format(Warnings.E060, instrument.IdentityInfo.InstrumentName));
                    return UploadResult.Error;
                }

                List<Models.Constants.Collections.ModbusError> writeResult = null;

                List<Tab> configTabs = null;

                bool tabWriteFailed = false;

                // The sectors are read before any tab is written, so the sector set written back
                // at the end reflects the instrument as it was before this upload.
                if (migrate)
                {
                    var sectorResult = await sectorsManager.ReadSectorsCollection(instrument);
                   
                    if (sectorResult.SectorError != ModbusError.NoError)
                    {
                        IMUtilities.ShowMessageError(string.Format(Warnings.E060, instrument.IdentityInfo.InstrumentName));
                        return UploadResult.Error;
                    }

                    result = sectorResult.Merge();

                    if (instrument.ModbusMap is not null)
                    {
                        // configTabs stays null when there is no Modbus map, which leaves the CRC
                        // list built further down empty.
                        configTabs = ConfigHelper.GetTabsFromInstrument(this.tabs, instrument);
                    }
                }

                // Progress<T> posts each report to the synchronization context that was current
                // when it was created. position is zero-based, so position 4 of total 10 is passed
                // to Calculate as 5 of 10.
                var callback = new Progress<ModbusProgressEventArgs>(x =>
                {
                    SubProgressValue = InstrumentManager.Helpers.Utilities.Calculate((double)x.position + 1, (double)x.total, 100);
                });

                // Each tab is written with the values it currently shows.
                foreach (var tab in tabs)
                {
                    // Tabs without an items property have nothing to write and are skipped.
                    if (tab.ItemsProperty is null)
                        continue;

                    // The runtime type of the tab's items decides whether they are written as one
                    // value or whether each alarm is written on its own.
                    Type type = tab.ItemsProperty.GetValue(tab, null).GetType();

                    // A compact tab is written as a whole, whatever type its items have.
                    if (tab.Compactview)
                    {
                        // The tab's current data is written with CRC 0.
                        var tabData = tab.ItemsProperty.GetValue(tab);
                        long crc = 0;
                        writeResult = await sectorsManager.WriteParameter(instrument, tabData, tab.CrcAutoProperty, crc, callback);
                    }
                    else
                    {
                        if (type == typeof(IMEnumerableDevice))
                        {

                            // The pattern match casts the value and skips the tab when it is not
                            // an IMEnumerableDevice.
                            if (!(tab.ItemsProperty.GetValue(tab) is IMEnumerableDevice items))
                                continue;

                            foreach (var alarm in items)
                            {
                                if (alarm is null)
                                    continue;

                                // Each configured alarm is written as it is.
                                var clone = alarm;

                                // Each alarm is written with no CRC property name and CRC 0. Each
                                // write replaces writeResult, so the check after this loop sees
                                // the last alarm's result.
                                writeResult = await sectorsManager.WriteParameter(instrument, clone, string.Empty, 0, callback);
                            }
                        }
                        else
                        {
                            var tabData = tab.ItemsProperty.GetValue(tab);

                            long crc = 0;

                            writeResult = await sectorsManager.WriteParameter(instrument, tabData, tab.CrcAutoProperty, crc, callback);
                        }
                    }

                    // A tab passes only if every returned code is NoError, and an empty list also
                    // passes. A null result or any other code marks the upload as failed and stops
                    // further tab writes. Tabs already written stay written.
                    if(writeResult is not null)
                    {
                        if (writeResult.All(d => d == ModbusError.NoError))
                            continue;
                        else
                        {
                            tabWriteFailed = true;
                            break;
                        }
                    }
                    else
                    {
                        tabWriteFailed = true;
                        break;
                    }
                }

                // Without migration the result depends on the tab writes alone. The migration
                // paths below do not consult tabWriteFailed, so their result reflects only the
                // sector write.
                if (!migrate)
                {
                    return tabWriteFailed ? UploadResult.Error : UploadResult.Success;
                }

                // Overwrite-all writes back every writable sector exactly as it was read, without
                // applying any tab CRCs.
                if (overwriteAll)
                {
                    if(result is null)
                    {
                        IMUtilities.ShowMessageError(String.Format(Warnings.E060, instrument.ModbusMap.DisplayName));
                        return UploadResult.Error;
                    }

                    var list = result.FindAll(d => d.IsWritable == true).ToList();

                    var writeResult2 = await sectorsManager.WriteSectorCollection(instrument, list);

                    if (writeResult2 == ModbusError.NoError)
                        return UploadResult.Success;
                    else
                        return UploadResult.Error;
                }

                if(result is null)
                {
                    IMUtilities.ShowMessageError(string.Format(Warnings.E060, instrument.ModbusMap.DisplayName));
                    return UploadResult.Error;
                }

                List<PropertyIdentity> tabConfigList = new List<PropertyIdentity>();

                if (!(configTabs is null))
                {
                    // A tab whose CrcAutoProperty is empty adds no entry. Each other tab adds its
                    // stored CRC, its order and the instrument's hardware version. For example,
                    // two config tabs, one of them with an empty CRC property, give a one-entry
                    // list.
                    var sectorsResult = from tab in configTabs
                                        let crcProperty = tab.CrcAutoProperty
                                        where crcProperty != string.Empty
                                        let IdentityInfo = instrument.IdentityInfo
                                        select new PropertyIdentity()
                                        {
                                            crc = ConfigHelper.ReadTabCrc(tab, crcProperty),
                                            order = tab.Order,
                                            hw = IdentityInfo.HardwareVersion
                                        };

                    tabConfigList.AddRange(sectorsResult);
                }

                // result is passed in here and filtered again afterwards, so the sectors written
                // are whatever this call leaves in that list.
                var uploadResult = ConfigHelper.UpdateCollectionWithTabConfiguration(result, tabConfigList);

                if (uploadResult == UploadResult.Error)
                {
                    return UploadResult.Error;
                }

                var validResult = result.FindAll(d => d.IsWritable == true);

                var result3 = await sectorsManager.WriteSectorCollection(instrument, validResult);

                if (result3 == ModbusError.NoError)
                    return UploadResult.Success;
                else
                    return UploadResult.Error;
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user and reported as Error, and the finally block
                // still closes the port.
                IMUtilities.ShowMessageException(ex);
                return UploadResult.Error;
            }
            finally
            {
                // Runs after every return above, including the failed open, so each path through
                // the try ends with the port closed.
                await ModbusHelper.ClosePort(instrument.Serialport);
            }
        }

        /// <summary>
        /// Asks for a configuration file and checks that it can be read. After the user confirms,
        /// it migrates the configuration without overwriting all sectors. Success closes the window
        /// with ExitCode FileMigration and DialogResult true. Failure shows E068 and closes it with
        /// DialogResult false.
        /// </summary>
        private async void MigrateWithFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ModbusIdentity identity = viewModel.SelectedIdentity;

                if (identity is null)
                    return;

                Instrument instrument = IMUtilities.GetInstrumentFromIdentity(identity);
               
                if(instrument is null)
                    return;

                var ofdResult = IMUtilities.OpenConfigFile(currentIdentity);

                if (!ofdResult.DialogResult)
                    return;

                var fileReadResult = IMUtilities.ReadConfigFile(ofdResult.FileName);

                if (!fileReadResult.Result)
                    return;

                InstrumentInfo info = fileReadResult.File.InstrumentInfo;

                bool overwriteAll = false;

                // Cancel stops here, before any UI change or port access.
                var messageResult = IMUtilities.ShowMessage($"{Warnings.P141} {instrument.IdentityInfo.SerialPort} ?", Warnings.Q, MessageBoxButton.OKCancel);

                if (messageResult == MessageBoxResult.Cancel)
                    return;

                UpdateUI(true);

                this.ActiveInstrument = instrument;

                var result = await UploadConfigToInstrument(instrument, sectorsManager, true, overwriteAll);

                if(result == UploadResult.Success)
                {
                    ExitCode = ExitCodeType.FileMigration;
                    DialogResult = true;
                }
                else
                {
                    IMUtilities.ShowMessageError(Warnings.E068);
                    DialogResult = false;
                }
            }
            catch(Exception error)
            {
                IMUtilities.ShowMessageException(error);
            }
            finally
            {
                ActiveInstrument = null;
            }
        }

        /// <summary>
        /// The checked radio button's Tag, parsed as an int, selects the upload mode, and values
        /// above Overwrite stop at the check below. overwriteAll is true only for Overwrite.
        /// migrate is true for values above Migration or equal to FactoryDefaults.
        /// </summary>
        private async void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SingleOrDefault throws if more than one radio button is checked, and the catch
                // below shows that exception.
                RadioButton selectedItem = AlarmsRadioButtonGroup.Children.OfType<RadioButton>().SingleOrDefault(d => d.IsChecked == true);
                if (selectedItem is null)
                    return;
                // A tag that does not parse leaves target at 0, and the handler continues with
                // that value.
                int.TryParse(selectedItem.Tag.ToString(), out int target);
                if (target > (int)ConfigUploadMode.Overwrite)
                    return;

                ModbusIdentity identity = viewModel.SelectedIdentity;
                Instrument instrument = IMUtilities.GetInstrumentFromIdentity(identity);
                if (instrument is null)
                    return;

                var ofdResult = IMUtilities.OpenConfigFile(identity);
                if (!ofdResult.DialogResult)
                    return;

                var fileReadResult = IMUtilities.ReadConfigFile(ofdResult.FileName);
                if (!fileReadResult.Result)
                    return;

                InstrumentInfo info = fileReadResult.File.InstrumentInfo;

                bool overwriteAll = (target == (int)ConfigUploadMode.Overwrite);

                var messageResult = IMUtilities.ShowMessage($"{Warnings.P141} {instrument.IdentityInfo.SerialPort} ?", Warnings.Q, System.Windows.MessageBoxButton.OKCancel);
                if (messageResult == MessageBoxResult.Cancel)
                    return;

                UpdateUI(true);

                this.ActiveInstrument = instrument;
                // The single | evaluates both comparisons, but for bools it gives the same result
                // as a logical OR.
                var tabResult = await UploadConfigToInstrument(instrument, sectorsManager, target > (int)ConfigUploadMode.Migration | target == (int)ConfigUploadMode.FactoryDefaults, overwriteAll);

                if (tabResult == UploadResult.Success)
                {
                    DialogResult = true;
                    UpdateUI(false);
                }
                else
                {
                    IMUtilities.ShowMessageError(Warnings.E068);
                    DialogResult = false;
                    UpdateUI(false);
                }
            }
            catch (Exception ex)
            {
                IMUtilities.ShowMessageException(ex);
            }
            finally
            {
                ActiveInstrument = null;
            }
        }
    }
}
