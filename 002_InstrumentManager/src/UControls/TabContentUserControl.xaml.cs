/*
 * Builds the editor for one tab of the opened instrument and writes the user's edits back to its
 * parameters. The constructor finds the tab in the shared model and sorts its parameters by group.
 * For each parameter it shows, it adds a bordered row under a group banner in MainPanel, and it
 * attaches handlers chosen by parameter type. Each handler turns the control's state into a
 * number, stores it on the parameter, runs visibility checks or rules through ParameterBodyguard,
 * and then calls Model.RefreshRealTimeSyncExpired. When the tab has a custom upload service, that
 * service adds its own parameters and fills ServicePanel, and the Download, Upload and Clear
 * buttons hand their work to it after a Yes/No confirmation.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace InstrumentManager.UControls
{
    /// <summary>
    /// Interaction logic for TabContentUserControl.xaml
    /// </summary>
    public partial class TabContentUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Looks up parameters by name for the multi-selection, checkbox and IP handlers.
        /// </summary>
        private readonly ParameterHelper pHelper = new ParameterHelper();
        // use the shared PasswordHelper so that the values are not being written and read every time
        private readonly PasswordHelper passwordHelper = PasswordHelper.Instance;
        /// <summary>
        /// One instance per control; its instance handlers, error display and rule execution are
        /// shared by every row of this tab.
        /// </summary>
        private readonly ParameterBodyguard parameterBodyguard = new ParameterBodyguard();
        /// <summary>
        /// Set only in the constructor, and null when no tab of the opened instrument has the given
        /// Id; IpTextBox_LostFocus searches its Parameters.
        /// </summary>
        private readonly Tab thisTab = null;
        /// <summary>
        /// Backing fields for the bound auto flags, copied from the custom upload service during
        /// construction.
        /// </summary>
        private bool customUploadServiceAutoUpload;
        private bool customUploadServiceAutoDownload;


        #region Model


        /// <summary>
        /// The shared application model; every handler reads its flags or refreshes its sync state
        /// through it.
        /// </summary>
        public ApplicationModel Model => ApplicationModel.Instance;


        #endregion Model


        #region ViewModel


        #region Basic PropertyChanged implementation for ViewModel implementation


        //Implement propertyChanged to support the ViewModel implementation
        public event PropertyChangedEventHandler PropertyChanged;


        //Helper method for PropertyChanged event
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Does nothing when no binding has subscribed; CallerMemberName fills in the calling
            // property's name, so setters pass no argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        #endregion Basic PropertyChanged implementation for ViewModel implementation


        /// <summary>
        /// Custom upload service of this tab, or null if the tab has none.
        /// </summary>
        public ICustomUploadInterface CustomUploadServiceInstance => thisTab?.CustomUploadInterface;

        /// <summary>
        /// Property Changed for Service Auto Upload
        /// </summary>
        public bool CustomUploadServiceAutoUpload
        {
            get => customUploadServiceAutoUpload;
            set
            {
                // Stores the value and raises PropertyChanged even when the new value equals the
                // old one.
                customUploadServiceAutoUpload = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Property Changed for Service Auto Download
        /// </summary>
        public bool CustomUploadServiceAutoDownload
        {
            get => customUploadServiceAutoDownload;
            set
            {
                customUploadServiceAutoDownload = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tab Id
        /// </summary>
        public int TabId { get; set; }

        /// <summary>
        /// Tab Name
        /// </summary>
        public string TabName { get; set; }


        #endregion


        /// <summary>
        /// The Id selects the tab; refreshControls is not read in this body.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TabContentUserControl(int Id, bool refreshControls)
        {
            TabId = Id;

            // Returns null when no tab matches, and SingleOrDefault throws if two tabs share the
            // Id.
            thisTab = Model.OpenedInstrument.Tabs.SingleOrDefault(p => p.ID == Id);

            // if the selected tab doesn't exist, break the constructor
            if (thisTab == null)
                return;

            // Bindings in the XAML resolve against this control's own properties, such as TabName
            // and the auto flags.
            DataContext = this;

            // Runs only for a found tab; with a missing tab the control stays uninitialized and
            // empty.
            InitializeComponent();

            TabName = thisTab.Name;

            // Tracks the group of the previous row, so a banner opens each time the group name
            // changes.
            string currentGroup = null;

            GroupBannerControl gr = null;
            // Only the first banner is created with ShowLine false, so no separator line appears
            // above the top group.
            bool first = true;

            // PreAmpGain is left out. Sorting by group name places each group in one contiguous
            // run, so each group gets one banner; for example, groups B, A, B become A, B, B and
            // produce two banners.
            var sortedPar = new ObservableCollection<Parameter>(thisTab.Parameters.Where(p => p.Name != App.parameters.PreAmpGain)
                                                        .OrderBy(p => p.GroupName).ThenBy(p => p.GroupIndex));

            // The index i is passed to ParameterValueControl, so it follows the sorted order.
            for (var i = 0; i < sortedPar.Count; i++)
            {
                var parameter = sortedPar[i];

                // The AB and CD halves of an IP address get no rows of their own; they are edited
                // through the Placeholder parameter's text box.
                if (parameter.IsIp is IpState.AB or IpState.CD)
                    continue;

                // if password / user role is not high, skip the hidden parameter
                if (!passwordHelper.CanSeeEverything && !parameter.IsVisible)
                    continue;

                var dockPanel = new DockPanel();

                var lockImage = TabGraphics.LockIcon(parameter);

                // RegisterName adds the element to this control's name scope and throws on a
                // duplicate name, so the names TabGraphics gives must be unique within the tab.
                RegisterName(lockImage.Name, lockImage);
                DockPanel.SetDock(lockImage, Dock.Left);
                dockPanel.Children.Add(lockImage);

                var tooltip = TabGraphics.ParameterTooltip(parameter);
                var par = TabGraphics.ParameterNameTextBox(parameter, tooltip);

                RegisterName(par.Name, par);
                DockPanel.SetDock(par, Dock.Top);
                dockPanel.Children.Add(par);

                var parameterValueControl = TabGraphics.ParameterValueControl(parameter, i);

                RegisterName(parameterValueControl.Name, parameterValueControl);
                dockPanel.Children.Add(parameterValueControl);

                // Read-only parameters still get a control but no handlers.
                AddControlHandlers(parameter, parameterValueControl);

                var unit = TabGraphics.UnitOfMeasurement(parameter);

                // Some parameters have no unit, and their rows have no right-docked element.
                if (unit != null)
                {
                    DockPanel.SetDock(unit, Dock.Right);

                    RegisterName(unit.Name, unit);
                    dockPanel.Children.Add(unit);
                }

                var border = TabGraphics.ParameterBorder(parameter);

                RegisterName(border.Name, border);
                // The border wraps the whole row and is the element placed in the group grid.
                border.Child = dockPanel;

                // Starts a new banner when this row's group differs from the previous row's.
                if (parameter.GroupName != currentGroup)
                {
                    currentGroup = parameter.GroupName;

                    gr = new GroupBannerControl { GroupName = currentGroup, ShowLine = !first };

                    // Banners are registered under GROUP_TEXT_ plus the group name.
                    var groupTextBlockName = "GROUP_TEXT_" + currentGroup;

                    RegisterName(groupTextBlockName, gr);

                    MainPanel.Children.Add(gr);
                    first = false;
                }

                // Adds the row to the grid of the current banner.
                gr.Grid.Children.Add(border);
            }

            // let the custom upload service render its parameters and fill the service panel
            if (CustomUploadServiceInstance != null)
            {
                // The auto flags are copied once, and their setters notify the bindings. The
                // service is then cast directly to ICustomTabParameters, so a service that lacks
                // that interface throws InvalidCastException here.
                CustomUploadServiceAutoDownload = CustomUploadServiceInstance.AutoDownload;
                CustomUploadServiceAutoUpload = CustomUploadServiceInstance.AutoUpload;
                ((ICustomTabParameters)CustomUploadServiceInstance).RenderParameters(MainPanel, false);
                ((ICustomTabParameters)CustomUploadServiceInstance).PopulateServicePanel(ServicePanel);
            }
        }


        /// <summary>
        /// Picks handlers by parameter kind: IP placeholders get text handlers, and the type number
        /// picks the rest. Type numbers 102–104 and anything above 106 get no handlers.
        /// </summary>
        private void AddControlHandlers(Parameter parameter, Control control)
        {
            // With no handlers attached, edits to read-only parameters are never written back.
            if (parameter.IsCurrentlyReadOnly)
                return;

            // if it a IP address for AB / CD combination
            if (parameter.IsIp == IpState.Placeholder)
            {
                (control as TextBox).LostKeyboardFocus += IpTextBox_LostFocus;
                (control as TextBox).PreviewTextInput += IpTextBox_PreviewTextInput;
                // Returns so a placeholder does not also get a handler for its type number.
                return;
            }

            switch (parameter.TypeNumber)
            {
                case 105:
                    (control as ComboBox).SelectionChanged += parameterBodyguard.ComboBox_SelectionChanged;
                    break;

                case 106:
                    (control as MultiSelectionComboBox).ToggleRequest += MultiComboBox_Toggled;
                    break;

                // Every type number up to 100 is edited as free text.
                case <= 100:
                    (control as TextBox).LostKeyboardFocus += parameterBodyguard.TextBox_LostFocus;
                    (control as TextBox).PreviewTextInput += ParameterBodyguard.TextBox_PreviewTextInput;
                    break;

                case 101:
                    (control as CheckBox).Checked += CheckBox_Toggled;
                    (control as CheckBox).Unchecked += CheckBox_Toggled;
                    break;
            }
        }


        /// <summary>
        /// Setting Handled cancels the typed text. It is accepted when its last character is a
        /// digit or its first character is '.', so "5" and "." get through while "a" is dropped.
        /// </summary>
        private static void IpTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // forces only ip characters in the box: nums 0-9, decimal "."
            if (!char.IsDigit(e.Text, e.Text.Length - 1))
                if (!e.Text.ToCharArray()[0].Equals('.')) // Disallow everything else
                    e.Handled = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IpTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The name is cut by fixed counts of 9 characters at each end, so it depends on
            // TabGraphics naming the control exactly that way.
            TextBox textBox = (TextBox)sender;
            // Drops the "parameter" prefix and the "IPTextBox" suffix TabGraphics gives the name.
            var editedParName = textBox.Name.Substring(9, textBox.Name.Length - 9 - 9);

            // Searches this tab's own parameters, unlike the other handlers, which use pHelper.
            Parameter parameter = thisTab.Parameters.SingleOrDefault(p => p.Name == editedParName);

            // Convert value into 2 ints
            IMUtilities.IpToAbcd(textBox.Text, out int ab, out int cd);

            // compute from pair of shorts
            int calcVal = (ab << 16) + cd;

            // Unchanged text returns here only while no error is set, so the stored address typed
            // back after an error goes on below and clears it.
            if (parameter.CorrectValue && IMUtilities.DoubleEquals(parameter.CurrentValue, calcVal))
                return;

            // Validation runs after the comparison above. Invalid text marks the parameter
            // incorrect, shows warning I054 and refreshes the sync state, but it leaves the stored
            // value unchanged.
            if (!IMUtilities.ValidateIPv4(textBox.Text))
            {
                parameter.CorrectValue = false;
                parameterBodyguard.SetErrorStatusGui(parameter, Warnings.I054);
                Model.RefreshRealTimeSyncExpired();
                return;
            }

            // The combined value is stored before the partners are looked up, so it stays set even
            // if a partner is missing.
            parameter.SetCurrentValue(calcVal, false);

            // The AB partner is named by the placeholder's first four characters, and the CD
            // partner by its first two plus "CD". If either one is missing, the method returns
            // with CorrectValue and the error display left as they were.
            Parameter paramAB = pHelper.GetParameter(parameter.Name.Substring(0, 4));
            Parameter paramCD = pHelper.GetParameter(parameter.Name.Substring(0, 2) + "CD");

            if (paramAB == null || paramCD == null)
                return;

            paramAB.SetCurrentValue(ab, false);
            paramCD.SetCurrentValue(cd, false);

            // Clears the error state only after both halves are written, then runs the rules with
            // the combined value.
            parameter.CorrectValue = true;
            parameterBodyguard.SetErrorStatusGui(parameter, null);
            // fire off library check rules
            parameterBodyguard.ExecRulesFromDll(parameter.Name, calcVal);
            Model.RefreshRealTimeSyncExpired();
        }

        /// <summary>
        /// Skipped while Model.Starting is set.
        /// </summary>
        private void MultiComboBox_Toggled(object sender, EventArgs e)
        {
            // exit while the application is starting
            if (Model.Starting)
                return;

            if (sender is not MultiSelectionComboBox multiSelectionComboBox)
                return;

            // Drops the first 9 and the last 14 characters of the control name to get the
            // parameter name.
            var editedParName = multiSelectionComboBox.Name.Substring(9, multiSelectionComboBox.Name.Length - 14 - 9);

            var parameter = pHelper.GetParameter(editedParName);

            if (parameter == null)
                return;

            // calculate the current value
            var calcVal = 0;

            // compute from bool items
            foreach (var item in multiSelectionComboBox.ItemsSource)
            {
                // Each item's Value is a bit position. For example, selected items with Values 0
                // and 3 give 1 | 8 = 9; unselected items clear bits that were never set, because
                // calcVal starts at 0.
                var newItem = (TypeComboItem)item;
                if (newItem.IsSelected)
                    calcVal |= 1 << newItem.Value;
                else
                    calcVal &= ~(1 << newItem.Value);
            }

            // Only a changed mask is stored, followed by the visibility checks, the rules and the
            // sync refresh.
            if (calcVal != parameter.CurrentIntValue)
            {
                parameter.SetCurrentValue(calcVal, false);
                parameterBodyguard.CheckParametersConditionalVisibility(editedParName);
                parameterBodyguard.ExecRulesFromDll(editedParName, calcVal);
                Model.RefreshRealTimeSyncExpired();
            }
        }

        /// <summary>
        /// The InitValues guard keeps values set programmatically during initialization from being
        /// written back as edits.
        /// </summary>
        private void CheckBox_Toggled(object sender, RoutedEventArgs e)
        {
            // exit while the values are being initialized
            if (Model.InitValues)
                return;

            if (sender is not CheckBox checkBox)
                return;

            // An indeterminate (null) IsChecked counts as unchecked, so it gives 0.
            var calcVal = checkBox.IsChecked.HasValue && checkBox.IsChecked.Value ? 1 : 0;

            // Drops the first 9 and the last 5 characters of the control name.
            var editedParName = checkBox.Name.Substring(9, checkBox.Name.Length - 5 - 9);

            var parameter = pHelper.GetParameter(editedParName);

            parameter?.SetCurrentValue(calcVal, false);
            // Unlike the multi-selection handler, this one runs the visibility checks, the rules
            // and the refresh even when the parameter is not found or its value is unchanged.
            parameterBodyguard.CheckParametersConditionalVisibility(editedParName);
            parameterBodyguard.ExecRulesFromDll(editedParName, calcVal);
            Model.RefreshRealTimeSyncExpired();
        }


        #region Buttons


        /// <summary>
        /// Download button clicked -> download the values from the Instrument
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DownloadButton_click(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes aborts without touching the device.
            if (IMUtilities.ShowMessage(string.Format(Messages.DownloadFromDevice), Warnings.I015, Messages.Yes,
                                        Messages.No) != MessageBoxResult.Yes)
                return;

            // Without a custom upload service, the click only logs an error.
            if (CustomUploadServiceInstance != null)
            {
                // Passes false to the service's Download.
                CustomUploadServiceInstance.Download(false);
            }
            else
            {
                Log.ForContext<TabContentUserControl>().Error("No Z-init at Download button");
            }
        }

        /// <summary>
        /// Upload button clicked -> transfer values to the Instrument
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UploadButton_click(object sender, RoutedEventArgs e)
        {
            // The same Yes/No confirmation as the download button precedes the transfer.
            if (IMUtilities.ShowMessage(string.Format(Messages.UploadToDevice), Warnings.I015, Messages.Yes,
                                        Messages.No) != MessageBoxResult.Yes)
                return;

            if (CustomUploadServiceInstance != null)
            {
                // Without a service, the upload is skipped and an error is logged.
                CustomUploadServiceInstance.Upload();
            }
            else
            {
                Log.ForContext<TabContentUserControl>().Error("No Z-init at Upload button");
            }
        }

        /// <summary>
        /// Clear button clicked -> restore values to default
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            if (IMUtilities.ShowMessage(string.Format(Messages.CustomClearButton), Warnings.I015, Messages.Yes,
                                        Messages.No) != MessageBoxResult.Yes)
                return;

            // The reset needs the service to implement ICustomTabParameters; after the reset, the
            // sync state is refreshed so the changed values count as pending.
            if (CustomUploadServiceInstance is ICustomTabParameters service)
            {
                service.ResetParametersValueToDefault();
                Model.RefreshRealTimeSyncExpired();
            }
            else
            {
                Log.ForContext<TabContentUserControl>().Error("No Z-init at Clear button");
            }
        }


        #endregion {Buttons}
    }
}
