/*
 * Lets the user choose a customer: either the internal client from ApplicationModel or the name of
 * a subfolder of Paths.SubCustomersFolder shown in a combo box. OK or Enter stores the choice in
 * SelectedCustomer and closes the dialog with DialogResult true. While the dialog is open, closing
 * windows does not end the application.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using static InstrumentManager.Models.Constants;

namespace InstrumentManager.Windows
{
	/// <summary>
	/// Логика взаимодействия для MulticustomerWindow.xaml
	/// </summary>
	public partial class MulticustomerWindow
	{
		public string SelectedCustomer { get; set; }
		public List<string> CustomersList { get; set; } = new List<string>();


		public MulticustomerWindow()
		{
			InitializeComponent();
			DataContext = this;

			// Keeps the application running when this dialog closes, even if no other window is
			// open yet.
			Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
		}

		private void Ok_Button_Click(object sender, RoutedEventArgs e)
		{
			if (radioJalvotorInternal.IsChecked == true)
			{
				SelectedCustomer = Models.ApplicationModel.Instance.CustomClient;
				DialogResult = true;
			}
			else
			{
				// This is null when nothing is selected in the combo box.
				SelectedCustomer = (string)CustomersCombo.SelectedItem;
				DialogResult = true;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			string[] dirs = Directory.GetDirectories(Paths.SubCustomersFolder);
			for (int i = 0; i < dirs.Length; i++)
			{
				string dir = dirs[i];
				CustomersList.Add(new DirectoryInfo(dir).Name);
			}

			// Matches by string equality against the folder names.
			CustomersCombo.SelectedItem = "БЕЗ ЗАКАЗЧИКА";
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			base.OnClosed(e);
			Application.Current.MainWindow = null;
			// Restores the normal mode so that closing a later main window ends the application.
			Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
		}

		private void CustomersCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only a change away from an earlier selection switches the radio button, so the first
			// selection made at load leaves it alone.
			if (e.RemovedItems.Count > 0)
			{
				radioCustomer.IsChecked = true;
			}
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter confirms the current choice.
			if (e.Key == Key.Enter)
			{
				Ok_Button_Click(sender, e);
			}
		}
	}
}
