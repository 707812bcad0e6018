using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.Models;

namespace InstrumentManager.Services
{
    partial class FormulasUploadService
    {
        /// <summary>
        /// One table of steps for each formula, then the tables of the options the instrument has.
        /// refresh rebuilds the parameters first. The tables sit in a panel of their own inside the
        /// tab's panel, so a rebuild leaves the tab's own parameter controls in place.
        /// </summary>
        public void RenderParameters(Panel panel, bool refresh = false)
        {
            if (panel != this.panel)
                panel.Children.Add(this.panel = new StackPanel());
            if (refresh)
                Parameters = null;

            this.panel.Children.Clear();
            foreach (var formula in (List<ObservableCollection<FormulaParameter>>)GetParameters())
            {
                var grid = CreateDataGrid(formula);
                grid.AddHandler(DataGridCell.SelectedEvent, new RoutedEventHandler(DataGridFormulaCell_Selected));
                this.panel.Children.Add(grid);
            }

            var options = new[] { Tolleranza, Volo, Lento }.ToList();
            if (OPZWQMC)
                options.Add(OPZWQMC_qtaTotaleCarico);
            if (OPZWSCARP)
                options.Add(OPZWSCARP_scaricoParzialeFC);
            OptionsDataGrids = options.Where(p => p.Count > 0).Select(CreateDataGrid).ToList();
            foreach (var grid in OptionsDataGrids)
            {
                grid.AddHandler(DataGridCell.SelectedEvent, new RoutedEventHandler(DataGridOptionsCell_Selected));
                this.panel.Children.Add(grid);
            }
        }
    }
}
