/*
 * Wraps a list of parameter controls in a panel that can be collapsed and shows an edited marker.
 * Whenever any child loses focus, the marker's binding is re-read so it reflects the current
 * values. IsEditedValue compares every parameter's current value with its default, both in
 * GenericParameterControl children and in DataGrid-based children. The collapse button toggles the
 * panel and re-reads the plus icon's binding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using Parameter = InstrumentManager.Models.Parameter;

namespace InstrumentManager.UControls
{
    /// <summary>
    /// Interaction logic for CollapsableControlGroup.xaml
    /// </summary>
    public partial class CollapsableControlGroup : UserControl
    {
        public string GroupName { get; }
        public bool IsCollapsed => MainPanel.Visibility == Visibility.Collapsed;

        /// <summary>
        /// Returns TRUE if any control has an editted value
        /// </summary>
        public bool IsEditedValue
        {
            get
            {
                bool isEdited = false;
                foreach (var ctrl in MainPanel.Children)
                    if (ctrl is GenericParameterControl)
                    {
                        // Compared at the helper's default precision; grid rows below use each
                        // parameter's own Decimals.
                        if (!IMUtilities.DoubleEquals(((GenericParameterControl) ctrl).Parameter.CurrentValue, ((GenericParameterControl) ctrl).Parameter.DefaultVal))
                            isEdited = true;
                    }
                    else if (((UserControl) ctrl).Content is DataGrid)
                        foreach (Parameter parameter in ((DataGrid) ((UserControl) ctrl).Content).ItemsSource)
                        {
                            if (!IMUtilities.DoubleEquals(parameter.CurrentValue, parameter.DefaultVal, parameter.Decimals))
                                isEdited = true;
                        }
                return isEdited;
            }
        }

        public CollapsableControlGroup(List<UserControl> Controls, string groupName)
        {
            InitializeComponent();
            DataContext = this;

            foreach(UserControl uc in Controls)
            {
                // LostFocus is a routed event, so focus leaving an inner element of a child also
                // triggers the refresh.
                uc.AddHandler(LostFocusEvent, new RoutedEventHandler(LostFocus_Update));
                MainPanel.Children.Add(uc);
            }

            GroupName = groupName;
        }

        private void LostFocus_Update(object sender, RoutedEventArgs e)
        {
            RefreshEditedValue();
        }
        public void RefreshEditedValue()
        {
            // Nothing here raises a change notification, so the Visibility binding is pulled from
            // its source by hand.
            Icon_Edited.GetBindingExpression(VisibilityProperty).UpdateTarget();
        }

        private void Collapse_Click(object sender, RoutedEventArgs e)
        {
            BooleanToVisibilityConverter boolToVis = new BooleanToVisibilityConverter();
            // The converter maps true to Visible and false to Collapsed. A visible panel becomes
            // Collapsed and a hidden one becomes Visible. IsVisible is also false while the whole
            // group is hidden, so a click then shows the panel.
            MainPanel.Visibility = (Visibility)boolToVis.Convert(!MainPanel.IsVisible, null, null, CultureInfo.GetCultureInfo(Settings.Default.Language));
            Icon_Plus.GetBindingExpression(VisibilityProperty).UpdateTarget();
        }
    }
}
