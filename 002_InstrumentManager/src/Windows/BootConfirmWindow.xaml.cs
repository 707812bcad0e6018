/*
 * Walks the user through the steps needed before an instrument boot is confirmed: picture
 * instructions, an RS-232 warning, a serial-port choice, and a boot panel whose Proceed button
 * unlocks after a five-second countdown. Window_Loaded picks the steps from the hardware code by
 * setting showInstructions and askForRs232. Each Proceed click clears the current step's flag and
 * calls UpdateView, which shows the panel of the first step still pending. Showing the boot panel
 * starts a DispatcherTimer and a background countdown that rewrites the button text, and the last
 * Proceed sets DialogResult to true.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace InstrumentManager.Windows
{
	public partial class BootConfirmWindow : Window
	{
		/// <summary>
		/// Set when the RS-232 warning step is still pending; the Proceed click that passes it
		/// hands over to askForRS232Selection.
		/// </summary>
		private bool askForRs232;

		/// <summary>
		/// Set while the port selection step is pending; cleared once a port is taken from
		/// Rs232Combo.
		/// </summary>
		private bool askForRS232Selection;

		private readonly HardwareCode InstrumentModel;

		public string SelectedCom { get; set; }

		private static readonly ApplicationModel model = ApplicationModel.Instance;

		/// <summary>
		/// Set for instruments that get the three instruction pages; while set, UpdateView shows
		/// only the instructions panel.
		/// </summary>
		private bool showInstructions;

		/// <summary>
		/// Saves the button's normal label while the countdown suffix is shown, so timer_Tick can
		/// restore it.
		/// </summary>
		private string ProceedButtonText { get; set; }

		public BootConfirmWindow(HardwareCode InstrumentModel)
		{
			InitializeComponent();

			// Re-centres the window on every resize, not only the first layout.
			SizeChanged += CenterWindowOnScreen;
			DataContext = this;
			this.InstrumentModel = InstrumentModel;

			BootPanel.IsVisibleChanged += (o, e) => InitTimer(o, e);
			RoutedCommand refreshCommand = new RoutedCommand();
			refreshCommand.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));
			CommandBindings.Add(new CommandBinding(refreshCommand, RefreshButton_Click));
			RoutedCommand proceedCommand = new RoutedCommand();
			proceedCommand.InputGestures.Add(new KeyGesture(Key.Return));
			// CanExecute follows ProceedButton.IsEnabled, so Enter cannot skip a step whose button
			// is disabled, such as during the countdown or with no ports found.
			CommandBindings.Add(new CommandBinding(proceedCommand, ProceedButton_Click, (s, e) => e.CanExecute = ProceedButton.IsEnabled));
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (InstrumentModel != null)
			{
				// Codes 225 to 247, apart from 240 and 245, get the instruction pages, and 225 and
				// 230 use their own image set.
				if (InstrumentModel.Code >= 225 && InstrumentModel.Code <= 247 && InstrumentModel.Code != 240 && InstrumentModel.Code != 245)
				{
					if (InstrumentModel.Code == 225 || InstrumentModel.Code == 230)
					{
						this.InstructionsPage1Image.Source = new BitmapImage(new Uri("/Resources/Instructions/p1_a_akp1050.jpg", UriKind.Relative));
						this.InstructionsPage2Image.Source = new BitmapImage(new Uri("/Resources/Instructions/p2_a_akp1050.png", UriKind.Relative));
						this.InstructionsPage3Image.Source = new BitmapImage(new Uri("/Resources/Instructions/p3_a_akp1050.png", UriKind.Relative));
					}
					else
					{
						this.InstructionsPage1Image.Source = new BitmapImage(new Uri("/Resources/Instructions/p1_a.jpg", UriKind.Relative));
						this.InstructionsPage2Image.Source = new BitmapImage(new Uri("/Resources/Instructions/p2.png", UriKind.Relative));
						this.InstructionsPage3Image.Source = new BitmapImage(new Uri("/Resources/Instructions/p3.png", UriKind.Relative));
					}
					showInstructions = true;
				}
				if ((InstrumentModel.Code >= 660 && InstrumentModel.Code <= 661) || InstrumentManager.Helpers.IMUtilities.TypeFromCode(InstrumentModel.Code) == InstrumentManager.Helpers.HwType.Wxxx)
				{
					this.RS232WarningTB.Text = ((InstrumentModel.Code >= 660 && InstrumentModel.Code <= 661) || InstrumentManager.Helpers.IMUtilities.TypeFromCode(InstrumentModel.Code) == InstrumentManager.Helpers.HwType.Wxxx)
						? Warnings.FW031
						: Warnings.FW025;

					// This condition matches the enclosing one, so askForRs232 is always true on
					// this path.
					this.askForRs232 = BootConfirmWindow.CheckIfAskForRS232(InstrumentModel.Code);
					if (InstrumentModel.Code >= 660 && InstrumentModel.Code <= 661)
					{
						this.InstructionImage.Source = new BitmapImage(new Uri("/Resources/Instructions/Boot_siggenxxx_4keys_a.gif", UriKind.Relative));
					}
					else
					{
						this.InstructionImage.Source = new BitmapImage(new Uri("/Resources/Boot_Wxxx_6keys_a.gif", UriKind.Relative));
						this.InstructionImage.Width = 180.0;
					}
					// Fills the port list early so the combo already has a selection when the
					// selection step appears.
					RefreshPorts();
				}
			}
			UpdateView();
		}

		public static bool CheckIfAskForRS232(int hwcode)
		{
			if (hwcode >= 660 && hwcode <= 661)
			{
				return true;
			}
			return InstrumentManager.Helpers.IMUtilities.TypeFromCode(hwcode) == InstrumentManager.Helpers.HwType.Wxxx;
		}

		/// <summary>
		/// Picks the panel by priority: instructions, then the RS-232 warning, then the boot panel
		/// unless port selection is pending, else the selection panel.
		/// </summary>
		private void UpdateView()
		{
			if (showInstructions)
			{
				InstructionsPanel.Visibility = Visibility.Visible;
				RS232Panel.Visibility = Visibility.Collapsed;
				BootPanel.Visibility = Visibility.Collapsed;
				Rs232SelectPanel.Visibility = Visibility.Collapsed;
				// Proceed stays disabled until the last instruction tab is reached by
				// ShowNextInstructionButton_Click.
				ProceedButton.IsEnabled = false;
			}
			else if (askForRs232)
			{
				RS232Panel.Visibility = Visibility.Visible;
				BootPanel.Visibility = Visibility.Collapsed;
				Rs232SelectPanel.Visibility = Visibility.Collapsed;
			}
			else if (!askForRS232Selection)
			{
				RS232Panel.Visibility = Visibility.Collapsed;
				Rs232SelectPanel.Visibility = Visibility.Collapsed;
				BootPanel.Visibility = Visibility.Visible;
			}
			else
			{
				RS232Panel.Visibility = Visibility.Collapsed;
				BootPanel.Visibility = Visibility.Collapsed;
				Rs232SelectPanel.Visibility = Visibility.Visible;
			}
		}

		private void InitTimer(object b, DependencyPropertyChangedEventArgs e)
		{
			// IsVisibleChanged also fires when the panel is hidden, so the countdown starts only
			// when it becomes visible.
			if ((bool)e.NewValue)
			{
				DispatcherTimer timer = new DispatcherTimer();
				timer.Tick += new EventHandler(this.timer_Tick);
				timer.Interval = TimeSpan.FromSeconds(5);
				ProceedButtonText = ProceedButton.Text;
				timer.Start();
				DateTime startTime = DateTime.Now;
				Task.Run(() => UpdateTimeout(timer, startTime));
				ProceedButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// Runs on a pool thread and polls until under one second remains. TimeSpan.Seconds
		/// truncates, so 3.7 s left gives 3 and the label shows "(4)"; the last update, with 0.9 s
		/// left, shows "(1)".
		/// </summary>
		private void UpdateTimeout(DispatcherTimer timer, DateTime startTime)
		{
			int seconds = timer.Interval.Seconds;
			while (seconds > 0)
			{
				var newSeconds = (timer.Interval - (DateTime.Now - startTime)).Seconds;
				if (seconds != newSeconds)
					Application.Current.Dispatcher.Invoke(() =>
					{
						// Invoke is needed because the button may only be changed on the UI
						// thread.
						ProceedButton.Text = $"{ProceedButtonText} ({newSeconds + 1})";
					});
				seconds = newSeconds;
			}
		}

		private void ProceedButton_Click(object sender, RoutedEventArgs e)
		{
			if (showInstructions)
			{
				showInstructions = false;
				InstructionsPanel.Visibility = Visibility.Collapsed;
				UpdateView();
			}
			else if (askForRs232)
			{
				askForRs232 = false;
				askForRS232Selection = true;
				RS232Panel.Visibility = Visibility.Collapsed;
				ProceedButton.IsEnabled = false;
				// Proceed was disabled just above, so it is re-enabled only if RefreshPorts finds
				// at least one port.
				RefreshPorts();
				UpdateView();
			}
			else if (askForRS232Selection)
			{
				// Yields null if nothing is selected in the combo.
				SelectedCom = Rs232Combo.SelectedItem as string;
				RefreshPorts();
				askForRS232Selection = false;
				Rs232SelectPanel.Visibility = Visibility.Collapsed;
				UpdateView();
			}
			else
			{
				DialogResult = true;
			}
		}

		private void RefreshButton_Click(object sender, RoutedEventArgs e)
		{
			RefreshPorts();
		}

		private void ShowNextInstructionButton_Click(object sender, RoutedEventArgs e)
		{
			InstructionsTabControl.SelectedIndex++;
			// With three tabs, moving from index 1 to 2 gives Count 3 == 2 + 1, so Next turns off
			// and Proceed turns on.
			if (InstructionsTabControl.Items.Count == InstructionsTabControl.SelectedIndex + 1)
			{
				this.NextButton.IsEnabled = false;
				ProceedButton.IsEnabled = true;
			}
			else
			{
				this.PreviousButton.IsEnabled = true;
			}
		}

		private void ShowPreviousInstructionButton_Click(object sender, RoutedEventArgs e)
		{
			InstructionsTabControl.SelectedIndex--;
			// Leaving the last tab disables Proceed again, and Next is always re-enabled because a
			// later tab now exists.
			if (InstructionsTabControl.Items.Count != InstructionsTabControl.SelectedIndex + 1)
			{
				ProceedButton.IsEnabled = false;
			}
			if (InstructionsTabControl.SelectedIndex == 0)
			{
				this.PreviousButton.IsEnabled = false;
			}
			this.NextButton.IsEnabled = true;
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			((DispatcherTimer)sender).Stop();
			ProceedButton.IsEnabled = true;
			ProceedButton.Text = ProceedButtonText;
		}

		private void RefreshPorts()
		{
			// No ports found leaves Proceed disabled, which blocks both the selection step and the
			// Enter shortcut.
			string[] ports = SerialPortFactory.GetSerialPorts();
			Rs232Combo.ItemsSource = ports;
			if (ports.Length == 0)
			{
				ProceedButton.IsEnabled = false;
			}
			else
			{
				ProceedButton.IsEnabled = true;
				// Preselection order is the opened instrument's firmware port, then the saved
				// RS232Port setting, then the first port. The null-conditional chain passes null
				// to Contains when no instrument is open, which fails the test and falls through.
				if (ports.Contains(model.OpenedInstrument?.DownloadedSectors?.FWPortName))
				{
					Rs232Combo.SelectedItem = model.OpenedInstrument.DownloadedSectors.FWPortName;
				}
				else if (!string.IsNullOrEmpty(Settings.Default.RS232Port))
				{
					Rs232Combo.SelectedItem = Settings.Default.RS232Port;
				}
				else
				{
					Rs232Combo.SelectedIndex = 0;
				}
			}
		}

		private void CenterWindowOnScreen(object sender, SizeChangedEventArgs e)
		{
			IMUtilities.CenterWindowOnScreen(this, e.NewSize.Width, e.NewSize.Height);
		}
	}
}
