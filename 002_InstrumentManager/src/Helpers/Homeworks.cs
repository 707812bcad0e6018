/*
 * Builds and refreshes the home page for the opened instrument. Each configured Tab becomes a WPF
 * TabItem that hosts a TabContentUserControl, and these are stored in the shared
 * ApplicationModel's HomeTabItems. LoadInstrument sets the model's Starting flag while the page is
 * built. CreateTabs first tears down the old tabs through CloseTabs, then binds each new tab's
 * visibility to Tab.ShouldBeShown. RefreshParametersUI then goes through each tab's parameters: it
 * updates lock icons and combo boxes, runs the bodyguard's range and dependence checks, and
 * finally re-evaluates conditional visibility and the calibration plot. GetTabControl finds these
 * controls by tab id or name inside HomeTabItems.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.UControls;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace InstrumentManager.Helpers
{
    public class Homeworks
    {
        private readonly ParameterHelper pHelper = new ParameterHelper();
        private readonly ParameterBodyguard bodyguard = new ParameterBodyguard();
        /// <summary>
        /// Shared singleton state: OpenedInstrument is read here, and HomeTabItems and SelectedTab
        /// are replaced or changed here.
        /// </summary>
        private readonly ApplicationModel model = ApplicationModel.Instance;

        /// <summary>
        /// Function to load the instrument configuration UI and data to the view.
        /// </summary>
        /// <param name="refreshControls">If true, it forces the controls to adapt themselves to the new parameters(example: Allowed Values change).</param>
        /// <param name="createUI">If true, it creates the UI based on the configuration in memory</param>
        public void LoadInstrument(bool refreshControls, bool createUI = true)
        {
            // Tell the system to not to enter save mode (Since we're loading we dont need save mode).
            model.Starting = true;

            // With createUI false, the only effect is setting Starting to true and then back to
            // false.
            if (createUI)
                LoadInstrumentUI(refreshControls);

            // Tell the system to enter save mode again.
            model.Starting = false;
        }

        /// <summary>
        /// Function to load the UI Elements based on the Device Configurations.
        /// </summary>
        /// <param name="refreshControls"></param>
        public void LoadInstrumentUI(bool refreshControls)
        {
            // Tabs must exist before the refresh, because RefreshParametersUI finds each tab's
            // control through HomeTabItems and skips tabs whose control it cannot find.
            CreateTabs(refreshControls);
            if (refreshControls)
                RefreshParametersUI();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateTabs(bool refreshControls)
        {
            CloseTabs();
            // Returns only when the list is empty, leaving HomeTabItems as the fresh empty
            // collection created by CloseTabs.
            if (model.OpenedInstrument.Tabs?.Count == 0)
                return;

            foreach (Tab tab in model.OpenedInstrument.Tabs)
            {
                // Create a container.
                var headerContainer = new StackPanel();
                headerContainer.Orientation = Orientation.Horizontal;

                // Create a label.
                var headerLabel = new Label();
                headerLabel.Content = tab.VerboseName;
                var markerLabel = new Label();
                // The marker's visibility is bound further down to the same ShouldBeShown value as
                // the tab itself.
                markerLabel.Content = "*";
                headerContainer.Children.Add(headerLabel);
                headerContainer.Children.Add(markerLabel);

                // Create a TabItem.
                var tabItem = new TabItem();
                tabItem.Header = headerContainer;
                tabItem.Content = new TabContentUserControl(tab.ID, refreshControls);

                var labelBinding = new Binding();
                labelBinding.Source = tab;
                labelBinding.Path = new PropertyPath(nameof(Tab.ShouldBeShown));
                labelBinding.Mode = BindingMode.OneWay;
                // BooleanToVisibilityConverter maps true to Visible and false to Collapsed, so a
                // tab whose ShouldBeShown is false disappears from the header row.
                labelBinding.Converter = new BooleanToVisibilityConverter();
                labelBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                BindingOperations.SetBinding(markerLabel, UIElement.VisibilityProperty, labelBinding);

                model.HomeTabItems.Add(tabItem);

                // Bind to TabItem visibility
                var binding = new Binding();
                binding.Source = tab;
                binding.Path = new PropertyPath(nameof(Tab.ShouldBeShown));
                binding.Mode = BindingMode.OneWay;
                binding.Converter = new BooleanToVisibilityConverter();
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                BindingOperations.SetBinding(tabItem, UIElement.VisibilityProperty, binding);
            }

            // Attach visibility handler
            foreach (var tabItem in model.HomeTabItems)
                tabItem.IsVisibleChanged += TabItem_IsVisibleChanged;
        }

        private void TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the tab being hidden is the selected one. Selection then moves to the
            // next tab. Example: with three tabs, hiding selected index 1 selects index 2, while
            // hiding selected index 2 leaves the selection unchanged.
            if ((bool)e.NewValue == false && sender == model.SelectedTab)
            {
                if (model.HomeTabItems.Count > 0)
                {
                    int index = model.HomeTabItems.IndexOf((TabItem)sender);

                    // If there is a next tab, focus it.
                    if (model.HomeTabItems.Count > index + 1)
                        model.SelectedTab = model.HomeTabItems.ElementAt(++index);
                }
            }
        }

        // Helper function
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateUnitOfMeasurements(Instrument instrument)
        {
            var parameters = instrument.ParametersList;
            // If no parameter is named DisplayUOM, no labels change.
            var parameter = ParameterHelper.GetParameter(parameters, "DisplayUOM");

            if (parameter == null)
                return;

            // The DisplayUOM value selects one entry, and its first item becomes the unit label
            // written onto every parameter in the list.
            string startLabel = Constants.Collections.UnitOfMeasurementString.ValueOrDefault(parameter.CurrentIntValue).Item1;
            foreach (var param in parameters)
                param.UnitOfMeasurement = startLabel;

            // Only shown tabs that have a custom upload interface are updated, and interfaces that
            // are not ICustomTabParameters are skipped by the as cast and the null check.
            var uploadTabs = instrument.Tabs.Where(t => t.CustomUploadInterface != null && t.ShouldBeShown);
            // Loop through all upload tabs with custom Interface
            foreach (var tab in uploadTabs)
            {
                // All Tabs which are relevant to us have to implement this interface.
                var customTab = tab.CustomUploadInterface as ICustomTabParameters;
                customTab?.SetParameterUom(startLabel);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateLockStatus(TabContentUserControl tabItem, Parameter parameter)
        {
            // When the selected configuration is not legal, lock icons and controls are left
            // exactly as they are.
            if (!model.OpenedInstrument.SelectedIsLegal)
                return;

            var isProtected = false;
            // Protection comes from the combo entry matching the current value. If no entry
            // matches, a warning is logged and isProtected stays false.
            if (parameter.IsCombo && parameter.ComboValues.FirstOrDefault(i => i.Value == parameter.CurrentValue) == null)
                Log.ForContext<Homeworks>().Warning($"No COMBO PARAMETER Found {parameter.Name} {parameter.CurrentValue}");
            else if (parameter.IsCombo)
                isProtected = parameter.ComboValues.FirstOrDefault(i => i.Value == parameter.CurrentValue).IsProtected;
            else
                isProtected = false;

            var isLocked = parameter.Protected | isProtected;
            // Authentication is only consulted for locked parameters, so an unlocked parameter
            // always counts as authenticated here.
            var notSwAuthenticated = isLocked ? PasswordHelper.Instance.IsNotSwAuthenticated : false;

            var lockIcon = tabItem.FindName($"parameter{parameter.Name}{Constants.XamlNames.LockIconString}") as VectorIcon;
            if (lockIcon != null)
            {
                // The icon shows the locked shape only while locked and unauthenticated.
                // Visibility.Hidden keeps the icon's layout space when the parameter is not
                // locked.
                lockIcon.IconGeometry = (Geometry)Application.Current.FindResource(notSwAuthenticated ? @"mLocked" : @"mUnLocked");
                lockIcon.Visibility = isLocked ? Visibility.Visible : Visibility.Hidden;
            }

            // Get the combo Box to disable it.
            var comboBox = tabItem.FindName($"parameter{parameter.Name}{Constants.XamlNames.ComboBoxNameSuffix}") as Control;
            // Controls are found by the parameter{Name}{suffix} naming convention, and a missing
            // control ends the update here.
            if (comboBox == null)
                return;

            if (comboBox is ComboBox)
            {
                foreach (var comboValue in parameter.ComboValues)
                {
                    foreach (var legalsParameter in comboValue.LegalsParameters)
                    {
                        var legalParameter = pHelper.GetParameter(legalsParameter);
                        if (legalParameter == null)
                            continue;
                        // Every legal parameter listed under any combo entry gets the protection
                        // of the currently selected entry, not of the entry that lists it.
                        // Example: isProtected true and notSwAuthenticated false gives Protected
                        // false.
                        legalParameter.Protected = isProtected & notSwAuthenticated;
                    }
                    comboValue.Refresh();
                }
            }

            // The control is disabled only when it is locked and not authenticated, and it is
            // enabled in every other case.
            comboBox.IsEnabled = isLocked ? !notSwAuthenticated : true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshParametersUI()
        {
            // Calibration points are populated first, so the plot refresh at the end has them.
            pHelper.PopulateRealCalibrationPoints();

            foreach (var tab in model.OpenedInstrument.Tabs)
            {
                var tabControl = GetTabControl(tab.ID);
                if (tabControl == null)
                    continue;

                // Hidden parameters are skipped unless the current password level can see
                // everything.
                foreach (var parameter in tab.Parameters.Where(p => p.IsVisible || PasswordHelper.Instance.CanSeeEverything))
                {
                    // Check Protected-Mode
                    UpdateLockStatus(tabControl, parameter);

                    bodyguard.CheckMinMax(parameter, parameter.CurrentValue, tabControl);
                    bodyguard.CheckDependence(parameter.Name, parameter.CurrentValue);
                }
                // Tab error status is recomputed after each tab's checks, so it reflects all
                // parameters checked so far.
                model.RefreshTabErrorStatus();
            }

            // Called once, after every tab has been checked.
            bodyguard.CheckParametersConditionalVisibility(null);

            // The plot's tab is looked up by the plot name rather than by id.
            RealCalibPlotCreator.RefreshRealCalibPlot(GetTabControl(Constants.Collections.PlotString));
        }

        private void CloseTabs()
        {
            // Clearing the template releases the visual tree of each old TabItem, and detaching
            // the handler stops old tabs from changing the selection.
            if (model.HomeTabItems != null)
                foreach (var tabItem in model.HomeTabItems)
                {
                    // Unhook event before clearing content
                    tabItem.IsVisibleChanged -= TabItem_IsVisibleChanged;
                    // Clear the xaml so we free the resources used by the gui
                    tabItem.Template = null;
                }

            // The collection is replaced with a new one rather than cleared.
            model.HomeTabItems = new ObservableCollection<TabItem>();
        }

        public void EmptyHomePage()
        {
            // Besides removing the tabs, this hides the header label and clears the active
            // configuration.
            CloseTabs();
            model.ShowHeaderLabel = false;
            model.ActiveConfiguration = null;
        }

        /// <summary>
        /// Returns the first tab content control with a matching TabId, or null when none matches
        /// or HomeTabItems is null.
        /// </summary>
        public TabContentUserControl GetTabControl(int id) => model.HomeTabItems?.FirstOrDefault(p => (p.Content as TabContentUserControl).TabId == id)?.Content as TabContentUserControl;
        public TabContentUserControl GetTabControl(string name) => model.HomeTabItems?.FirstOrDefault(p => (p.Content as TabContentUserControl).TabName == name)?.Content as TabContentUserControl;
    }
}
