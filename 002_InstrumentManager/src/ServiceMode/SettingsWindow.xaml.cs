/*
 * A WPF dialog where the user picks a firmware folder, a customer subfolder inside it and a set of
 * serial ports for service mode, and the choices are saved to application settings. The
 * constructor binds the window to itself, then Init reads the folder, fills the customer list and
 * restores the saved customer and port selection. LoadCustomers decides from the folder whether a
 * customer must be chosen. Saving checks the expected folder layout, stores ports, folder and
 * customer, sets RefreshPath when the folder or customer changed, and closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using InstrumentManager.Helpers;

namespace InstrumentManager.ServiceMode
{
    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        //----------------------------------------------------------

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The compiler fills in the calling member's name, so each setter below can notify
        /// bindings without passing a string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //----------------------------------------------------------

        public List<string> SelectedComPorts { get; set; }
        /// <summary>
        /// Written only by the save handler: true when the stored folder or customer was changed.
        /// Cancel leaves it untouched, so it stays false unless set elsewhere.
        /// </summary>
        public bool RefreshPath { get; set; }
        public List<string> ComPorts { get; private set; }

        string mFwFolder;
        public string FwFolder
        {
            get => mFwFolder;
            set
            {
                mFwFolder = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaced only when a non-default folder is loaded; on the default path the previous list
        /// is kept.
        /// </summary>
        List<string> customersList;
        public List<string> CustomersList
        {
            get => customersList;
            set
            {
                customersList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True makes a customer selection mandatory on save; LoadCustomers sets it to false for
        /// the default path.
        /// </summary>
        bool requestCustomer;
        public bool RequestCustomer
        {
            get => requestCustomer;
            set
            {
                requestCustomer = value;
                OnPropertyChanged();
            }
        }

        //----------------------------------------------------------

        public SettingsWindow(string[] ports)
        {
            InitializeComponent();
            // ComPorts raises no change, so it is set before the bindings resolve against this
            // window's own properties.
            ComPorts = ports.ToList();
            DataContext = this;

            Init();
        }

        //----------------------------------------------------------

        private void Init()
        {
            FwFolder = ServiceModeMethods.GetFwFolder();
            // Must run after FwFolder is assigned, because LoadCustomers compares it with the
            // default path.
            LoadCustomers();

            string cust = Properties.Settings.Default.ServiceModeSelectedCustomer;
            if (!string.IsNullOrEmpty(cust))
                CustomersCombo.SelectedItem = cust;

            // The stored port list is null until a save has written one.
            if (Properties.Settings.Default.ServiceModePortsList != null)
            {
                foreach (var item in Properties.Settings.Default.ServiceModePortsList)
                    PortsListView.SelectedItems.Add(item);
            }
        }

        private void LoadCustomers()
        {
            if (FwFolder.Equals(ServiceModeMethods.SMDefaultPath))
            {
                // Clearing the selection makes save use FwFolder itself as the customer path.
                CustomersCombo.SelectedItem = null;
                RequestCustomer = false;
                return;
            }
            RequestCustomer = true;
            CustomersList = ServiceModeMethods.GetAvailableCustomers(FwFolder);
        }

        //----------------------------------------------------------

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveButton_OnClickBase_OnClick(object sender, RoutedEventArgs e)
        {
            string customerPath;

            if (RequestCustomer && CustomersCombo.SelectedItem == null)
            {
                IMUtilities.ShowMessageError("You must select a customer firmware for Service Mode");
                return;
            }

            string customer = string.Empty;
            if (CustomersCombo.SelectedItem != null)
                customer = CustomersCombo.SelectedItem.ToString();
            // With an empty customer Path.Combine returns FwFolder unchanged, so the default
            // folder is checked directly; with customer "acme" and folder "C:\fw" it gives
            // "C:\fw\acme".
            customerPath = Path.Combine(FwFolder, customer);

            if (!Directory.Exists(Path.Combine(customerPath, "firmwares"))
                || !Directory.Exists(Path.Combine(customerPath, "<folder>"))
                || !File.Exists(Path.Combine(customerPath, "firmwares", "<file>")))
            {
                IMUtilities.ShowMessageError("Error in fw files! Check file at\n" + customerPath + "\nin the specified directory.");
                return;
            }

            // Settings hold the port list as a StringCollection, so the selected items are copied
            // into one.
            StringCollection sc = new StringCollection();
            sc.AddRange(PortsListView.SelectedItems.Cast<string>().ToArray());
            Properties.Settings.Default.ServiceModePortsList = sc;

            RefreshPath = false;
            string savedFolder = Properties.Settings.Default.ServiceModeFWFolder;
            bool isDefaultFolder = FwFolder.Equals(ServiceModeMethods.SMDefaultPath);
            // Saved null with the default folder: nothing is written. Saved "D:\fw" and now
            // default: null is stored and a refresh is flagged. Saved null and now "D:\x": "D:\x"
            // is stored.
            if (!(string.IsNullOrEmpty(savedFolder) && isDefaultFolder) && !FwFolder.Equals(savedFolder))
            {
                // The default folder is stored as null rather than as its path.
                Properties.Settings.Default.ServiceModeFWFolder = isDefaultFolder ? null : FwFolder;
                RefreshPath = true;
            }

            string selectedCustomer = CustomersCombo.SelectedItem?.ToString();
            string savedCustomer = Properties.Settings.Default.ServiceModeSelectedCustomer;
            // When nothing was saved before, this branch runs and flags a refresh even if the
            // selection is also null.
            if (savedCustomer == null || !savedCustomer.Equals(selectedCustomer))
            {
                Properties.Settings.Default.ServiceModeSelectedCustomer = selectedCustomer;
                RefreshPath = true;
            }

            // Settings are written to disk before the window closes.
            Properties.Settings.Default.Save();
            Close();
        }
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //----------------------------------------------------------
        #region Path
        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // The browser opens at the current folder; if it is cancelled, FwFolder stays as it
            // was.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog { SelectedPath = FwFolder };
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FwFolder = folderBrowserDialog.SelectedPath;
            }
            // Runs whether or not the dialog was confirmed, so RequestCustomer and the customer
            // list are recomputed either way.
            LoadCustomers();
        }
        #endregion
        //----------------------------------------------------------
    }
}
