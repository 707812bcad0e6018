using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using InstrumentManager.Models;

namespace InstrumentManager.Services
{
    partial class FormulasUploadService
    {
        /// <summary>
        /// One table of steps for each formula, then the tables of the options the instrument has.
        /// refresh rebuilds the parameters first.
        /// </summary>
        public void RenderParameters(Panel panel, bool refresh = false)
        {
            this.panel = panel;
            if (refresh)
                Parameters = null;

            panel.Children.Clear();
            foreach (var formula in (List<ObservableCollection<FormulaParameter>>)GetParameters())
                panel.Children.Add(CreateDataGrid(formula));

            var options = new[] { Tolleranza, Volo, Lento }.ToList();
            if (OPZWQMC)
                options.Add(OPZWQMC_qtaTotaleCarico);
            if (OPZWSCARP)
                options.Add(OPZWSCARP_scaricoParzialeFC);
            foreach (ObservableCollection<Parameter> option in options.Where(p => p.Count > 0))
                panel.Children.Add(CreateDataGrid(option));
        }
    }
}
