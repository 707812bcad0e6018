using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using Newtonsoft.Json;
using Serilog;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using FormsApplication = System.Windows.Forms.Application;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Logica di interazione per ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        public async Task<bool> PopulateInstrument(Instrument selectedInstrument)
        {
            progressInstrument = selectedInstrument;

            if (!InstrumentManager.Helpers.ConnectionHelper.CheckIdentity(selectedInstrument,
                InstrumentManager.Helpers.ConnectionHelper.CheckMode.Connection))
                return false;

            if (selectedInstrument.IsLegacy || selectedInstrument.IsHidden)
            {
                Log.ForContext<ConnectionWindow>().Warning("Cancelled");
                IMUtilities.ShowMessageError(Warnings.E039);
                return false;
            }

            UpdateUI(true);

            await new Parser().PopulateParameters(selectedInstrument);

            var tabs = selectedInstrument.Tabs.Where(t => t.CustomUploadInterface != null && t.ShouldBeShown);

            var full = await sectorsManager.ReadFullMemoryAsync(selectedInstrument, false);

            if (full == null)
            {
                Log.ForContext<ConnectionWindow>().Error("CheckIdentity was false");
                IMUtilities.ShowMessageError(Warnings.E029);
                UpdateUI(false);
                return false;
            }

            selectedInstrument.DownloadedSectors = full;
            selectedInstrument.SelectedOpzs = Parser.GetSelectedOptions(selectedInstrument, full?.AllTags);

            selectedInstrument.CustomParametersValue = new Dictionary<string, IServiceData>();
            foreach (var t in tabs)
            {
                t.CustomUploadInterface.ProgressChangedRequest += (o, ea) => viewModel.CurrentProgress = (ea as ProgressEventArgs).CurrentValue;

                if (t.CustomUploadInterface.AutoDownload)
                {
                    await t.CustomUploadInterface.Download(false);
                    selectedInstrument.CustomParametersValue.Add(t.CustomUploadInterface.GetType().ToString(),
                        ((ICustomTabParameters)t.CustomUploadInterface).GetParametersValue());
                }
            }

            UpdateUI(false);

            WorkingInstrument = selectedInstrument;

            ExitCode = ExitCodeType.Connect;
            Log.ForContext<ConnectionWindow>().Information("Selecting instrument: {@selectedInstrument}", selectedInstrument);

            return true;
        }

#if false // generated code for another XAML (style event setters)
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 3:

                    var butt = (System.Windows.Controls.Button)(target);
                    butt.Click += new System.Windows.RoutedEventHandler(this.UpdateFirmwareButton_OnClick);
                    break;
                case 4:

                    var label = (System.Windows.Controls.Label)(target);
                    label.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.UpdateFirmwareButton_OnClick);
                    break;
                case 9:

                    var tButt = (System.Windows.Controls.Button)(target);
                    tButt.Click += new System.Windows.RoutedEventHandler(this.UpdateFirmwareButton_OnClick);
                    break;
                default:

                    System.Windows.EventSetter value = new System.Windows.EventSetter();
                    value.Event = MouseDoubleClickEvent;
                    value.Handler = new System.Windows.Input.MouseButtonEventHandler(this.ConnectOrUpdateButton_Click);
                    ((System.Windows.Style)(target)).Setters.Add(value);
                    break;
            }
            return;

        }
#endif
    }
}
