/*
 * Builds WPF flow-document table pieces for formula parameters and answers whole-form questions
 * about the parameter collections. GetTableParameterRow and GetTableGroupRow each wrap a single
 * row in its own TableRowGroup. One is for a parameter and one is for a group header, and
 * tableView decides the column layout of both. AnyParameterError, SetParameterUom and
 * AnyValueChanged walk the same collections: the nested Parameters collections plus Tolleranza,
 * Volo, Lento, OPZWQMC_qtaTotaleCarico and OPZWSCARP_scaricoParzialeFC, skipping any that are
 * null.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace InstrumentManager.Services
{
    partial class FormulasUploadService : ICustomTabParameters, ICustomUploadInterface
    {
        /// <summary>
        /// Returns a group with one row. In table view the row has three cells (step index, product
        /// index text, label value); otherwise it has two (verbose name, label value).
        /// </summary>
        private TableRowGroup GetTableParameterRow(
            double fontSize,
            FormulaParameter textBox,
            bool tableView)
        {
            string text;
            // The name cell is built in both views but is only added to the row when tableView is
            // false.
            var tableParameterNameCell = new TableCell(
            new Paragraph(new Run(IMUtilities.GetParameterVerbose(textBox))))
            {
                Padding = new Thickness(25, 2, 5, 2),
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = Brushes.Black
            };
            var tableParameterValueCell = new TableCell(
                new Paragraph(new Run(textBox.LabelValue)))
            {
                Padding = new Thickness(5, 2, 5, 2),
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = Brushes.Black
            };
            int index = textBox.FormulaStepIndex;
            var tableParameterIndexCell = new TableCell(
                new Paragraph(new Run(index.ToString())))
            {
                // The index cell takes the same 25-unit left padding as the name cell, because it
                // fills the first column in table view.
                Padding = new Thickness(25, 2, 5, 2),
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = Brushes.Black
            };
            // The index variable is reused for the product index, and the plain number is kept as
            // the default text.
            index = textBox.ProductIndex;
            text = index.ToString();
            // With OPZWSCARI set, 1000 and 0 are shown as the two Messages strings instead of
            // numbers; any other value, such as 7, still shows "7".
            if (OPZWSCARI)
            {
                if (textBox.ProductIndex == 1000)
                    text = Messages.ScaricoAttivo;
                else if (textBox.ProductIndex == 0)
                    text = Messages.ScaricoDisattivo;
            }

            var tableParameterProductIndexCell = new TableCell(
                new Paragraph(new Run(text)))
            {
                Padding = new Thickness(5, 2, 5, 2),
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = Brushes.Black
            };

            var tablerow = new TableRow();
            // The font size is set on the row, so every cell inherits it.
            tablerow.FontSize = fontSize;
            if (tableView)
            {
                tablerow.Cells.Add(tableParameterIndexCell);
                tablerow.Cells.Add(tableParameterProductIndexCell);
                tablerow.Cells.Add(tableParameterValueCell);
            }
            else
            {
                tablerow.Cells.Add(tableParameterNameCell);
                tablerow.Cells.Add(tableParameterValueCell);
            }

            var tablerowgroup = new TableRowGroup();
            tablerowgroup.Rows.Add(tablerow);
            return tablerowgroup;
        }

        private TableRowGroup GetTableGroupRow(
            double fontSize,
            string groupVerboseName,
            bool tableView)
        {
            var groupCell = new TableCell(new Paragraph(new Run(groupVerboseName)))
            {
                // The span must equal the number of cells in the parameter rows built above (3 in
                // table view, 2 otherwise) so the header covers the full table width.
                ColumnSpan = tableView ? 3 : 2,
                Padding = new Thickness(5, 3, 5, 3),
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = Brushes.Black,
                FontSize = fontSize,
                Background = Brushes.LightYellow
            };

            var tablerow = new TableRow();
            tablerow.Cells.Add(groupCell);

            var tablerowgroup = new TableRowGroup();
            tablerowgroup.Rows.Add(tablerow);
            return tablerowgroup;
        }
        /// <summary>
        /// Returns true as soon as any parameter in any non-null collection has CorrectValue false.
        /// It returns false when every collection is null or empty.
        /// </summary>
        public bool AnyParameterError()
        {
            if (Parameters != null)
                foreach (var collection in Parameters)
                    if (collection.Any(p => !p.CorrectValue))
                        return true;

            if (OPZWQMC_qtaTotaleCarico != null && OPZWQMC_qtaTotaleCarico.Any(p => !p.CorrectValue))
                return true;
            if (Tolleranza != null && Tolleranza.Any(p => !p.CorrectValue))
                return true;
            if (Volo != null && Volo.Any(p => !p.CorrectValue))
                return true;
            if (Lento != null && Lento.Any(p => !p.CorrectValue))
                return true;
            if (OPZWSCARP_scaricoParzialeFC != null && OPZWSCARP_scaricoParzialeFC.Any(p => !p.CorrectValue))
                return true;
            return false;
        }

        public void SetParameterUom(string uom)
        {
            // The nested Parameters collections are skipped entirely when the instrument has a
            // selected option with Id 5; the other five collections are updated regardless.
            if (Parameters != null &&
                !Instrument.SelectedOpzs.Any(o => o.Id == 5))
            {
                foreach (var oc in Parameters)
                    foreach (var p in oc)
                        p.UnitOfMeasurement = uom;
            }

            if (OPZWQMC_qtaTotaleCarico != null)
                foreach (var p in OPZWQMC_qtaTotaleCarico)
                    p.UnitOfMeasurement = uom;
            if (OPZWSCARP_scaricoParzialeFC != null)
                foreach (var p in OPZWSCARP_scaricoParzialeFC)
                    p.UnitOfMeasurement = uom;
            if (Tolleranza != null)
                foreach (var p in Tolleranza)
                    p.UnitOfMeasurement = uom;
            if (Volo != null)
                foreach (var p in Volo)
                    p.UnitOfMeasurement = uom;
            if (Lento != null)
                foreach (var p in Lento)
                    p.UnitOfMeasurement = uom;
        }

        /// <summary>
        /// A parameter counts as changed only when its value differs under the Decimals-aware
        /// comparison and its CorrectValue is true, so edits that are invalid never make this
        /// return true.
        /// </summary>
        public bool AnyValueChanged()
        {
            if (Parameters != null)
                foreach (var collection in Parameters)
                    if (collection.Any(p =>
                    {
                        // Only the Parameters collections also treat a product-index change as a
                        // change; the five collections below compare values alone.
                        if (!IMUtilities.DoubleEquals(
                             p.CurrentValue,
                             p.OriginalValue,
                             p.Decimals) ||
                            p.ProductIndex != p.ProductIndexOriginalValue)
                            return p.CorrectValue;
                        return false;
                    }))
                        return true;

            _ = Instrument.SelectedProgram.Value;

            // Tolleranza, Volo, Lento, OPZWQMC_qtaTotaleCarico and OPZWSCARP_scaricoParzialeFC
            // each repeat the same test, and the first match ends the search.
            if (Tolleranza != null && Tolleranza.Any(p =>
            {
                if (!IMUtilities.DoubleEquals(
                        p.CurrentValue,
                        p.OriginalValue,
                        p.Decimals))
                    return p.CorrectValue;
                return false;
            }))
                return true;
            if (Volo != null && Volo.Any(p =>
            {
                if (!IMUtilities.DoubleEquals(
                        p.CurrentValue,
                        p.OriginalValue,
                        p.Decimals))
                    return p.CorrectValue;
                return false;
            }))
                return true;
            if (Lento != null && Lento.Any(p =>
            {
                if (!IMUtilities.DoubleEquals(
                        p.CurrentValue,
                        p.OriginalValue,
                        p.Decimals))
                    return p.CorrectValue;
                return false;
            }))
                return true;
            if (OPZWQMC_qtaTotaleCarico != null && OPZWQMC_qtaTotaleCarico.Any(p =>
            {
                if (!IMUtilities.DoubleEquals(
                        p.CurrentValue,
                        p.OriginalValue,
                        p.Decimals))
                    return p.CorrectValue;
                return false;
            }))
                return true;
            if (OPZWSCARP_scaricoParzialeFC != null && OPZWSCARP_scaricoParzialeFC.Any(p =>
            {
                if (!IMUtilities.DoubleEquals(
                        p.CurrentValue,
                        p.OriginalValue,
                        p.Decimals))
                    return p.CorrectValue;
                return false;
            }))
                return true;

            // Reached when every collection is null, or when none holds a valid changed value.
            return false;
        }

    }
}
