using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace InstrumentManager.UControls
{
    //To Remove The Selection Of Cells in the Datagrid
    class FormulaDataGrid : DataGrid
    {
        public Style DataGridStyle { get => Style; set => Style = value; }
        public Style DataGridCellStyle { get => CellStyle; set => CellStyle = value; }

        /// <summary>
        /// Called when an edited cell is left.
        /// </summary>
        public EventHandler<DataGridCellEditEndingEventArgs> OnDataGridLostFocus { get; set; }

        /// <summary>
        /// Called when the check box of a row changes; only with CanCheck.
        /// </summary>
        public EventHandler<DataTransferEventArgs> OnFormulaCheckboxChecked { get; set; }

        public bool Selected { get; set; }
        public bool Grouping { get; set; }
        public bool CanCheck { get; set; }
        public bool NeedsMin { get; set; }

        /// <summary>
        /// The empty override skips DataGrid's drag handling, so dragging never extends the
        /// selection.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) { }

        /// <summary>
        /// A grid given no columns shows each parameter's name and an editable value, plus its
        /// minimum and a check box when asked for.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (Columns.Count > 0 || AutoGenerateColumns == false)
                return;

            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            Columns.Add(new DataGridTextColumn { Binding = new Binding("SevenSegment"), IsReadOnly = true });
            Columns.Add(new DataGridTextColumn { Binding = new Binding("Name"), IsReadOnly = true });
            if (NeedsMin)
                Columns.Add(new DataGridTextColumn { Binding = new Binding("Min"), IsReadOnly = true });
            // The value column is the one ParameterBodyguard.DataGrid_LostFocus checks (CurrentString): the
            // value is stored only by that check, within its limits, as the tabs' own text boxes do.
            Columns.Add(new DataGridTextColumn { Binding = new Binding("CurrentValue") { Mode = BindingMode.OneWay }, Header = Properties.Messages.Set, SortMemberPath = "CurrentString" });
            if (CanCheck)
            {
                var check = new Binding("IsCurrentlyShown") { NotifyOnSourceUpdated = true };
                Columns.Add(new DataGridCheckBoxColumn { Binding = check });
                SourceUpdated += (s, e) => OnFormulaCheckboxChecked?.Invoke(s, e);
            }
            if (Grouping && newValue != null)
                CollectionViewSource.GetDefaultView(newValue).GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
            if (!Selected)
                SelectionUnit = DataGridSelectionUnit.FullRow;
            CellEditEnding += (s, e) => OnDataGridLostFocus?.Invoke(s, e);
        }
    }

}
