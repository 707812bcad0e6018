using System.Windows.Controls;
using System.Windows.Input;

namespace InstrumentManager.UControls
{
    //To Remove The Selection Of Cells in the Datagrid
    class FormulaDataGrid : DataGrid
    {
        /// <summary>
        /// The empty override skips DataGrid's drag handling, so dragging never extends the
        /// selection.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) { }
    }

}
