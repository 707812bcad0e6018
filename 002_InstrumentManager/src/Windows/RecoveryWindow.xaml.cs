/*
 * A dialog that writes firmware back onto an instrument, either from a restore file or from a
 * model and Legacy/Main variant the user picks. The constructor fills the model list from the
 * database, then either preselects from saved settings or locks both combos to values taken from
 * the restore data. It closes itself on load if the file yields nothing. Confirming picks a
 * firmware entry from the application model, finds a firmware file, opens the port, shows the
 * update window modally, then closes the port and returns true. A null ReadSectors marks manual
 * mode throughout.
 */
using Microsoft.Win32;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using InstrumentManager.Context;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using MoreLinq;

namespace InstrumentManager.Windows
{
	/// <summary>
	/// Interaction logic for RecoveryWindow.xaml
	/// </summary>
	public partial class RecoveryWindow : Window
	{
		private readonly  ModbusHelper modbusHelper;
		/// <summary>
		/// Its InstrumentList is the only source searched when the firmware entry is autoselected
		/// on confirm.
		/// </summary>
		readonly private ApplicationModel model	= ApplicationModel.Instance;

		/// <summary>
		/// Stays null in manual mode; this null check is how the confirm handler tells manual mode
		/// from restore mode.
		/// </summary>
		private SectorsCollection ReadSectors = null;
		private Instrument loadedInstrument;
		private string restoreFilePath;
		/// <summary>
		/// Set only from restore data, so in manual mode PopulatePortCombo falls back to the first
		/// port found.
		/// </summary>
		private string PreselectedSerialPort;
		public RecoveryWindow(string restoreFilePath = null)
		{
			InitializeComponent();
			modbusHelper = new ModbusHelper();

			this.restoreFilePath = restoreFilePath;

            // Ctrl+R re-reads the port list through the same handler as the refresh button.
            RoutedCommand refreshPortCommand = new RoutedCommand();
			refreshPortCommand.InputGestures.Add(new KeyGesture(
				modifiers: ModifierKeys.Control,
				key: Key.R
				));
			CommandBindings.Add(
				new CommandBinding(refreshPortCommand, this.SelectRefreshPortButton_Click)
			);

			// Enter runs the whole confirm path, exactly as the OK button does.
			RoutedCommand confirmCommand = new RoutedCommand();
			confirmCommand.InputGestures.Add(new KeyGesture(
				key: Key.Enter
				));
			CommandBindings.Add(
				new CommandBinding(confirmCommand, this.SelectOkButton_Click)
			);

			DataContext = this;

			using (IContext db = new IContext())
			{
				List<HWCodes> hwCodes = db.HWCodes.ToList();
				SelectInstrumentComboBox.ItemsSource = hwCodes;
				SelectInstrumentComboBox.DisplayMemberPath = "DisplayName";
				// --
				if (this.restoreFilePath == null)  // Ручной выбор инструмента и порта
				{
					ReadSectors = null;

					// Reselects the model saved in settings, otherwise the first model, so the
					// combo is not left empty when any model exists.
					HWCodes selInst = hwCodes.Where(p => p.ModelCodeName == Settings.Default.CInstrument).FirstOrDefault();
					if (selInst != null)
					{
						SelectInstrumentComboBox.SelectedItem = selInst;
					}
					else if (hwCodes.Count > 0)
					{
						SelectInstrumentComboBox.SelectedIndex = 0;
					}
					if (!string.IsNullOrEmpty(Settings.Default.CLegacy)) SelectLegacyComboBox.SelectedValue = Settings.Default.CLegacy;
				}
				else			// Новый чип
				{
					SelectInstrumentComboBox.IsEnabled = false;
					SelectLegacyComboBox.IsEnabled = false;
					// Данные в файл найдены
					loadedInstrument = RestoreFunctions.GetRestoreData(this.restoreFilePath);
					if (loadedInstrument != null)
					{
						ReadSectors = loadedInstrument.DownloadedSectors;
					}
					else
					{
						// Closing is deferred to the Loaded event, and the early return also skips
						// filling the port list.
						Loaded += (s, e) => this.Close();
						return;
					}

					PreselectedSerialPort = ReadSectors.FWPortName;
					// If the restore file's hardware code is not in the database, the disabled
					// combo stays unselected.
					HWCodes selInst = hwCodes.Where(p => p.Code == loadedInstrument.SelectedHwCode.Code).FirstOrDefault();
					if (selInst != null)
					{
						SelectInstrumentComboBox.SelectedItem = selInst;
					}

					if (ReadSectors.IsLegacy)
					{
						SelectLegacyComboBox.SelectedValue = "Legacy";
					}
					else
					{
						SelectLegacyComboBox.SelectedValue = "Main";
					}
				}
			}
			PopulatePortCombo();
		}

		//* -------------------------------------------------------------------------------- *//
		///<summary> Закрыть окно (по кнопке) </summary>
		private void Close ( object sender, EventArgs e )
		{
			this.Close();
		}

		///<summary> Выполнить "Запись" </summary>
		private async void SelectOkButton_Click ( object sender, RoutedEventArgs e )
		{
			// Legacy selects the matching entry with the lowest FirmwareFrom, Main the one with
			// the highest.
			bool legacy = (SelectLegacyComboBox.SelectedValue as string) == "Legacy";
			var selInst = SelectInstrumentComboBox.SelectedValue as HWCodes;

			string firmwarePath = null;

			using (IContext db = new IContext())
			{
				//FW -- autoselect
				Instrument found;
				if (legacy)
				{
					// MoreLinq's MinBy and MaxBy return every item tied at the extreme, hence
					// FirstOrDefault, which gives null when no entry carries the selected code.
					found = model.InstrumentList.Where(p => p.HwCodes.Where(t => t.Code == selInst.Code).Count() > 0).MinBy(p => p.FirmwareFrom).FirstOrDefault();
				}
				else
				{
					found = model.InstrumentList.Where(p => p.HwCodes.Where(t => t.Code == selInst.Code).Count() > 0).MaxBy(p => p.FirmwareFrom).FirstOrDefault();
				}
				string instrumentName = found?.Name;
				// An empty firmware path is reported as error E036 before the name and port check
				// runs.
				firmwarePath = found == null ? string.Empty : found.UC;

				string selPort = SelectPortComboBox.SelectedValue as string;
				if (string.IsNullOrEmpty(firmwarePath))
				{
					IMUtilities.ShowMessageError(Warnings.E036);
					return;
				}
				if (string.IsNullOrEmpty(instrumentName) || string.IsNullOrEmpty(selPort))
				{
					IMUtilities.ShowMessage(string.Format(Warnings.I001, Messages.Instrum), "");
					return;
				}
				// Manual mode has no restore data: a copy of the instrument found for the selection
				// is recovered, as the selected model.
				if (ReadSectors == null)
				{
					loadedInstrument = found.Clone();
					// First cannot fail here, because found was filtered on having this code.
					loadedInstrument.SelectedHwCode = found.HwCodes.First(t => t.Code == selInst.Code);
				}
			}

			string autoLoadedFPath = null;

			if (ReadSectors != null)
			{
				// Restore mode uses the firmware file named in the restore data; if that file is
				// missing, the update window gets no preloaded path.
				string restoreFwPath = Path.Combine(Paths.RestoreDataFiles, loadedInstrument.DownloadedSectors.RecoveryFwFileName);
				if (File.Exists(restoreFwPath))
				{
					autoLoadedFPath = restoreFwPath;
				}
			}
			else
			{
				// Matches the text before the first underscore, so "ABC_1.2.bin" matches prefix
				// "ABC". When nothing matches, fwPath stays null and File.Exists below returns
				// false.
				string fwPath = Directory.GetFiles(Paths.Fws).FirstOrDefault(p => Path.GetFileNameWithoutExtension(p).Split('_')[0] == selInst.FirmwarePrefix);
				if ((IMUtilities.TypeFromCode((int)selInst.Code) == HwType.Multichannel) & legacy)
				{
					// Multichannel legacy uses the same file name with an .rf4 extension, so
					// "ABC_1.2.bin" becomes "ABC_1.2.rf4".
					fwPath = Path.ChangeExtension(fwPath, ".rf4");
				}
				if (File.Exists(fwPath))
				{
					autoLoadedFPath = fwPath;
				}
			}

			loadedInstrument.Serialport = SerialPortFactory.CreateSerialPort(SelectPortComboBox.SelectedValue as string);
			loadedInstrument.IsRecovery = true;
			loadedInstrument.RecoveryFilePath = restoreFilePath;
			// For a 12-character serial, ProductionYear is the characters at index 3 and 4, and
			// SerialNumber is the last 7 characters. A serial shorter than 5 characters (manual mode
			// has none) leaves both empty; without a firmware version or program (manual mode)
			// VersionString is null and ActiveProgram 0.
			loadedInstrument.Identity = new ModbusIdentity
			{
				PortName  = loadedInstrument.Serialport.PortName,
				BaudRate  = loadedInstrument.Serialport.BaudRate,
				VersionString = loadedInstrument.SelectedFwVersion?.ToString(),
				HwCode = loadedInstrument.SelectedHwCode.Code,
				ProductionYear = loadedInstrument.SerialNumber.Length < 5 ? string.Empty : loadedInstrument.SerialNumber.Substring(3, 2),
				SerialNumber = loadedInstrument.SerialNumber.Length < 5 ? string.Empty : loadedInstrument.SerialNumber.Substring(5, loadedInstrument.SerialNumber.Length - 5),
				ActiveProgram = loadedInstrument.SelectedProgram.GetValueOrDefault()
			};
			// The port is opened before the update window is shown and closed only after it
			// returns, without saving the port in settings.
			Task task = this.modbusHelper.Open(loadedInstrument.Serialport, savePortInSettings: false);
			await task;

			FWUpdateWindow flashFW = new FWUpdateWindow(loadedInstrument, autoLoadedFPath)
			{
				Owner = this
			};
			flashFW.ShowDialog();
			task = ModbusHelper.ClosePort(loadedInstrument.Serialport);
			await task;
			// Setting DialogResult closes this dialog with true whatever the update window did.
			this.DialogResult = true;
		}

		///<summary> Нажата кнопка Отмена </summary>
		private void SelectCancelButton_Click ( object sender, RoutedEventArgs e )
		{
			this.DialogResult = false;
		}

		///<summary> Обновить список доступных портов </summary>
		private void SelectRefreshPortButton_Click ( object sender, RoutedEventArgs e )
		{
			PopulatePortCombo();
		}

		///<summary> Заполнить список опроса доступных портов значениями </summary>
		private void PopulatePortCombo()
		{
			string[] ports = SerialPortFactory.GetSerialPorts();
			SelectPortComboBox.ItemsSource = ports;
			// In manual mode PreselectedSerialPort is null, so this check finds nothing and the
			// first port is chosen.
			if (ports.Contains(PreselectedSerialPort))
			{
				SelectPortComboBox.SelectedValue = PreselectedSerialPort;
			}
			else if (ports.Any())
			{
				SelectPortComboBox.SelectedIndex = 0;
			}
		}

	}
}
