/*
 * Builds a WPF flow-document Table listing the selected program's formula parameters for printing,
 * but only after the user confirms a print prompt. The method first chooses a layout: three
 * columns for selected programs 15 to 17 (the linear layout), two columns otherwise. It adds a
 * title row across the full width. In the linear layout it then adds numbered per-product sections
 * for Tolleranza, Lento and Volo. Next it walks the collections from GetParameters, one per
 * formula, adding each group heading once and one row per parameter through GetTableGroupRow and
 * GetTableParameterRow. A running formula index links each formula to its entries in Tolleranza,
 * Volo and the optional OPZWQMC and OPZWSCARP collections.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace InstrumentManager.Services
{
    internal partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
    {
        /// <summary>
        /// Returns the parameter table, or an empty Table when the user does not answer Yes.
        /// fontSize is the base size: the title uses two units more and the column headings two
        /// units less, so 12 gives a 14 title and 10 headings.
        /// </summary>
        public Table PrintParameters(double fontSize)
        {
            // Only a Yes answer builds content; any other result falls through to the else branch.
            if (Helpers.IMUtilities.ShowMessage(Messages.PrintFormulas, Messages.Print, Messages.Yes, Messages.No) == 
                MessageBoxResult.Yes)
            {
                // Both bounds are inclusive, so programs 15, 16 and 17 use the linear layout,
                // while 14 or 18 use the two-column layout.
                bool isLinearPrint = false;
                var selectedProgram = Instrument.SelectedProgram.Value;
                if (selectedProgram >= 15 && selectedProgram <= 17)
                {
                    isLinearPrint = true;
                }

                // With CellSpacing at 0, the half-unit bottom borders of adjacent cells meet and
                // act as row separators inside the one-unit outer border.
                var TableParam = new Table()
                {
                    CellSpacing = 0,
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Colors.Black),
                };

                // The first column sizes to its content. The third column exists only in the
                // linear layout, so a full-width row must span 3 columns there and 2 otherwise.
                TableParam.Columns.Add(new TableColumn() { Width = GridLength.Auto });
                TableParam.Columns.Add(new TableColumn());
                if (isLinearPrint)
                {
                    TableParam.Columns.Add(new TableColumn());
                }

                var ColumnHeader = new TableRow();

                // The span follows the column count chosen above, so the title always covers the
                // whole width.
                ColumnHeader.Cells.Add(new TableCell(new Paragraph(new Run(Messages.Formule)))
                {
                    ColumnSpan = isLinearPrint ? 3 : 2,
                    Padding = new Thickness(5, 3, 5, 3),
                    BorderThickness = new Thickness(0, 0, 0, 0.5),
                    BorderBrush = new SolidColorBrush(Colors.Black),
                    FontSize = fontSize + 2,
                    FontWeight = FontWeights.Bold,
                    Background = new SolidColorBrush(Colors.LightGray),
                });

                var header = new TableRowGroup();
                header.Rows.Add(ColumnHeader);
                TableParam.RowGroups.Add(header);

                if (isLinearPrint)
                {
                    // Sets how many numbered product rows each linear section prints. The value is
                    // halved when OPZWSCARI is set, so a formulaProductStep of 10 prints rows 1 to
                    // 5.
                    var formulaProductSteps = OPZWSCARI ? formulaProductStep / 2 : formulaProductStep;

                    // A linear section is printed only when its collection is non-null. The
                    // collection must then hold at least formulaProductSteps entries, because
                    // ElementAt reads positions 0 through formulaProductSteps - 1 and throws past
                    // the end.
                    if (Tolleranza != null)
                    {
                        TableParam.RowGroups.Add(GetTableGroupRow(fontSize, Properties.Parameters.Tolerance, isLinearPrint));

                        var toleranceHeader = new TableRow() { FontSize = fontSize, };

                        // In these column headings the index sits in the auto-width first column
                        // and the Value cell spans the other two, which fills the three-column
                        // layout.
                        toleranceHeader.Cells.Add(new TableCell(new Paragraph(new Run(Messages.ProductIndex)))
                        {
                            Padding = new Thickness(5, 3, 5, 3),
                            BorderThickness = new Thickness(0, 0, 0, 0.5),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                            FontSize = fontSize - 2,
                            FontWeight = FontWeights.Bold
                        });

                        toleranceHeader.Cells.Add(new TableCell(new Paragraph(new Run(Messages.Value)))
                        {
                            Padding = new Thickness(5, 3, 5, 3),
                            BorderThickness = new Thickness(0, 0, 0, 0.5),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                            FontSize = fontSize - 2,
                            FontWeight = FontWeights.Bold,
                            ColumnSpan = 2,
                        });

                        var toleranceHeaderGroup = new TableRowGroup();
                        toleranceHeaderGroup.Rows.Add(toleranceHeader);
                        TableParam.RowGroups.Add(toleranceHeaderGroup);

                        // The row label is v + 1 while ElementAt uses v, so the row labelled 1
                        // shows Tolleranza's first entry.
                        for (int v = 0; v < formulaProductSteps; v++)
                        {
                            var toleranceRow = new TableRow() { FontSize = fontSize, };

                            toleranceRow.Cells.Add(new TableCell(new Paragraph(new Run((v + 1).ToString())))
                            {
                                // A left padding of 25 indents the index relative to its heading,
                                // which uses 5.
                                Padding = new Thickness(25, 2, 5, 2),
                                BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = new SolidColorBrush(Colors.Black),
                            });

                            // The value spans columns two and three, matching the Value heading
                            // above it.
                            toleranceRow.Cells.Add(new TableCell(new Paragraph(new Run(Tolleranza.ElementAt(v).LabelValue)))
                            {
                                Padding = new Thickness(5, 2, 5, 2),
                                BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = new SolidColorBrush(Colors.Black),
                                ColumnSpan = 2,
                            });

                            // Each row gets its own row group, appended in loop order, so printed
                            // order follows product index.
                            var toleranceGroup = new TableRowGroup();
                            toleranceGroup.Rows.Add(toleranceRow);
                            TableParam.RowGroups.Add(toleranceGroup);
                        }
                    }

                    // Same layout as the tolerance section, with the same row count and the lent
                    // heading; Lento is printed only in the linear layout.
                    if (Lento != null)
                    {
                        TableParam.RowGroups.Add(GetTableGroupRow(fontSize, Properties.Parameters.lent, isLinearPrint));

                        var lentoHeader = new TableRow() { FontSize = fontSize, };

                        lentoHeader.Cells.Add(new TableCell(new Paragraph(new Run(Messages.ProductIndex)))
                        {
                            Padding = new Thickness(5, 3, 5, 3),
                            BorderThickness = new Thickness(0, 0, 0, 0.5),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                            FontSize = fontSize - 2,
                            FontWeight = FontWeights.Bold
                        });

                        lentoHeader.Cells.Add(new TableCell(new Paragraph(new Run(Messages.Value)))
                        {
                            Padding = new Thickness(5, 3, 5, 3),
                            BorderThickness = new Thickness(0, 0, 0, 0.5),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                            FontSize = fontSize - 2,
                            FontWeight = FontWeights.Bold,
                            ColumnSpan = 2,
                        });

                        var lentoHeaderGroup = new TableRowGroup();
                        lentoHeaderGroup.Rows.Add(lentoHeader);
                        TableParam.RowGroups.Add(lentoHeaderGroup);

                        for (int i = 0; i < formulaProductSteps; i++)
                        {
                            var lentoRow = new TableRow() { FontSize = fontSize, };

                            lentoRow.Cells.Add(new TableCell(new Paragraph(new Run((i + 1).ToString())))
                            {
                                Padding = new Thickness(25, 2, 5, 2),
                                BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = new SolidColorBrush(Colors.Black),
                            });

                            lentoRow.Cells.Add(new TableCell(new Paragraph(new Run(Lento.ElementAt(i).LabelValue)))
                            {
                                Padding = new Thickness(5, 2, 5, 2),
                                BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = new SolidColorBrush(Colors.Black),
                                ColumnSpan = 2,
                            });

                            var lentoGroup = new TableRowGroup();
                            lentoGroup.Rows.Add(lentoRow);
                            TableParam.RowGroups.Add(lentoGroup);
                        }
                    }

                    if (Volo != null)
                    {
                        // Same pattern again, reading Volo under the alvo heading.
                        TableParam.RowGroups.Add(GetTableGroupRow(fontSize, Properties.Parameters.alvo, isLinearPrint));

                        var alvoHeader = new TableRow() { FontSize = fontSize, };

                        alvoHeader.Cells.Add(new TableCell(new Paragraph(new Run(Messages.ProductIndex)))
                        {
                            Padding = new Thickness(5, 3, 5, 3),
                            BorderThickness = new Thickness(0, 0, 0, 0.5),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                            FontSize = fontSize - 2,
                            FontWeight = FontWeights.Bold
                        });

                        alvoHeader.Cells.Add(new TableCell(new Paragraph(new Run(Messages.Value)))
                        {
                            Padding = new Thickness(5, 3, 5, 3),
                            BorderThickness = new Thickness(0, 0, 0, 0.5),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                            FontSize = fontSize - 2,
                            FontWeight = FontWeights.Bold,
                            ColumnSpan = 2,
                        });

                        var alvoHeaderGroup = new TableRowGroup();
                        alvoHeaderGroup.Rows.Add(alvoHeader);
                        TableParam.RowGroups.Add(alvoHeaderGroup);

                        for (int i = 0; i < formulaProductSteps; i++)
                        {
                            var itemRowAlvo = new TableRow() { FontSize = fontSize, };

                            itemRowAlvo.Cells.Add(new TableCell(new Paragraph(new Run((i + 1).ToString())))
                            {
                                Padding = new Thickness(25, 2, 5, 2),
                                BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = new SolidColorBrush(Colors.Black),
                            });

                            itemRowAlvo.Cells.Add(new TableCell(new Paragraph(new Run(Volo.ElementAt(i).LabelValue)))
                            {
                                Padding = new Thickness(5, 2, 5, 2),
                                BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = new SolidColorBrush(Colors.Black),
                                ColumnSpan = 2,
                            });

                            var alvoGroup = new TableRowGroup();
                            alvoGroup.Rows.Add(itemRowAlvo);
                            TableParam.RowGroups.Add(alvoGroup);
                        }
                    }
                }

                // Tracks the group names already seen across all formulas, not per formula. A
                // group heading therefore appears only at that group's first parameter in the
                // whole table.
                var groupsAlreadyAdded = new List<string>();
                // Zero-based position of the current formula. It selects that formula's entry from
                // Tolleranza, Volo, OPZWQMC_qtaTotaleCarico and OPZWSCARP_scaricoParzialeFC, and
                // increases once per outer collection.
                var formulaIndex = 0;
                // Each inner collection is read as one formula's parameters, in the same order
                // used to index the per-formula value collections.
                var parameters = this.GetParameters() as List<ObservableCollection<FormulaParameter>>;
                foreach (var currentFormula in parameters)
                {
                    foreach (var item in currentFormula)
                    {
                        if (!groupsAlreadyAdded.Contains(item.GroupName))
                        {
                            // The group name is looked up in the Groups resources. An empty result
                            // suppresses the heading, but the name is still recorded below, so
                            // that group never gets a heading later either.
                            var to = Helpers.IMUtilities.ResxOrDefault(item.GroupName, typeof(Groups));

                            if (!string.IsNullOrEmpty(to))
                            {
                                TableParam.RowGroups.Add(GetTableGroupRow(fontSize, to, isLinearPrint));

                                // In the linear layout, each printed group heading is followed by
                                // a three-cell heading row for formula step, product index and
                                // value. When the group heading is suppressed, this row is skipped
                                // too.
                                if (isLinearPrint)
                                {
                                    var itemRow = new TableRow() { FontSize = fontSize, };

                                    itemRow.Cells.Add(new TableCell(new Paragraph(new Run(Messages.FormulaStep)))
                                    {
                                        Padding = new Thickness(5, 3, 5, 3),
                                        BorderThickness = new Thickness(0, 0, 0, 0.5),
                                        BorderBrush = new SolidColorBrush(Colors.Black),
                                        FontSize = fontSize - 2,
                                        FontWeight = FontWeights.Bold
                                    });

                                    itemRow.Cells.Add(new TableCell(new Paragraph(new Run(Messages.ProductIndex)))
                                    {
                                        Padding = new Thickness(5, 3, 5, 3),
                                        BorderThickness = new Thickness(0, 0, 0, 0.5),
                                        BorderBrush = new SolidColorBrush(Colors.Black),
                                        FontSize = fontSize - 2,
                                        FontWeight = FontWeights.Bold
                                    });

                                    itemRow.Cells.Add(new TableCell(new Paragraph(new Run(Messages.Value)))
                                    {
                                        Padding = new Thickness(5, 3, 5, 3),
                                        BorderThickness = new Thickness(0, 0, 0, 0.5),
                                        BorderBrush = new SolidColorBrush(Colors.Black),
                                        FontSize = fontSize - 2,
                                        FontWeight = FontWeights.Bold
                                    });

                                    TableRowGroup rowGroup = new TableRowGroup() { };
                                    rowGroup.Rows.Add(itemRow);
                                    TableParam.RowGroups.Add(rowGroup);
                                }
                            }

                            // Recording the name here stops the heading from repeating for later
                            // parameters of the same group, in this formula or any later one.
                            groupsAlreadyAdded.Add(item.GroupName);
                        }

                        // Every parameter gets its own row, whether or not its group heading was
                        // printed.
                        TableParam.RowGroups.Add(GetTableParameterRow(fontSize, item, isLinearPrint));
                    }

                    // In the two-column layout, tolerance and alvo appear once per formula,
                    // directly after that formula's parameters, instead of as numbered per-product
                    // sections; Lento has no counterpart here.
                    if (!isLinearPrint)
                    {
                        if (Tolleranza != null)
                        {
                            var toleranceRow = new TableRow() { FontSize = fontSize, };

                            toleranceRow.Cells.Add(new TableCell(new Paragraph(new Run(Properties.Parameters.Tolerance)))
                            {
                                Padding = new Thickness(25, 2, 5, 2),
                                BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = new SolidColorBrush(Colors.Black),
                            });

                            // formulaIndex picks this formula's tolerance; for example, the third
                            // collection from GetParameters reads Tolleranza.ElementAt(2).
                            // Tolleranza therefore needs at least as many entries as there are
                            // formulas.
                            toleranceRow.Cells.Add(new TableCell(new Paragraph(new Run(Tolleranza.ElementAt(formulaIndex).LabelValue)))
                            {
                                Padding = new Thickness(5, 2, 5, 2),
                                BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = new SolidColorBrush(Colors.Black),
                            });

                            var toleranceGroup = new TableRowGroup();
                            toleranceGroup.Rows.Add(toleranceRow);
                            TableParam.RowGroups.Add(toleranceGroup);
                        }

                        if (Volo != null)
                        {
                            var AlvoRowHeader = new TableRow() { FontSize = fontSize, };

                            AlvoRowHeader.Cells.Add(new TableCell(new Paragraph(new Run(Properties.Parameters.alvo)))
                            {
                                Padding = new Thickness(25, 2, 5, 2),
                                BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = new SolidColorBrush(Colors.Black),
                            });

                            // Volo is indexed the same way, so it also needs one entry per
                            // formula.
                            AlvoRowHeader.Cells.Add(new TableCell(new Paragraph(new Run(Volo.ElementAt(formulaIndex).LabelValue)))
                            {
                                Padding = new Thickness(5, 2, 5, 2),
                                BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = new SolidColorBrush(Colors.Black),
                            });

                            TableRowGroup AlvoGroup = new TableRowGroup();
                            AlvoGroup.Rows.Add(AlvoRowHeader);
                            TableParam.RowGroups.Add(AlvoGroup);
                        }
                    }

                    // Printed in either layout when OPZWQMC is set and the collection has entries.
                    // In the linear layout the label spans two columns, so the value lands in the
                    // third column under the Value heading.
                    if (OPZWQMC && OPZWQMC_qtaTotaleCarico != null && OPZWQMC_qtaTotaleCarico.Count() > 0)
                    {
                        var firstRowInSchemaItem = new TableRow() { FontSize = fontSize, };

                        firstRowInSchemaItem.Cells.Add(new TableCell(new Paragraph(new Run(Messages.TotalQty)))
                        {
                            Padding = new Thickness(25, 2, 5, 2),
                            BorderThickness = new Thickness(0, 0, 0, 0.5),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                            ColumnSpan = isLinearPrint ? 2 : 1,
                        });

                        firstRowInSchemaItem.Cells.Add(new TableCell(new Paragraph(new Run(OPZWQMC_qtaTotaleCarico.ElementAt(formulaIndex).LabelValue)))
                        {
                            Padding = new Thickness(5, 2, 5, 2),
                            BorderThickness = new Thickness(0, 0, 0, 0.5),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                        });

                        TableRowGroup firstRowInSchema = new TableRowGroup();
                        firstRowInSchema.Rows.Add(firstRowInSchemaItem);
                        TableParam.RowGroups.Add(firstRowInSchema);
                    }

                    // Follows the same rule as the total quantity row, using the OPZWSCARP flag,
                    // its collection and the setunl label.
                    if (OPZWSCARP && OPZWSCARP_scaricoParzialeFC != null && OPZWSCARP_scaricoParzialeFC.Count() > 0)
                    {
                        var firstRowInSchemaItem2 = new TableRow() { FontSize = fontSize, };

                        firstRowInSchemaItem2.Cells.Add(new TableCell(new Paragraph(new Run(Properties.Parameters.setunl)))
                        {
                            Padding = new Thickness(25, 2, 5, 2),
                            BorderThickness = new Thickness(0, 0, 0, 0.5),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                            ColumnSpan = isLinearPrint ? 2 : 1,
                        });

                        firstRowInSchemaItem2.Cells.Add(new TableCell(new Paragraph(new Run(OPZWSCARP_scaricoParzialeFC.ElementAt(formulaIndex).LabelValue)))
                        {
                            Padding = new Thickness(5, 2, 5, 2),
                            BorderThickness = new Thickness(0, 0, 0, 0.5),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                        });

                        TableRowGroup secondRowInSchema = new TableRowGroup();
                        secondRowInSchema.Rows.Add(firstRowInSchemaItem2);
                        TableParam.RowGroups.Add(secondRowInSchema);
                    }

                    // Incremented only after all of this formula's rows are added, so the next
                    // formula reads the next entries.
                    formulaIndex++;
                }
                return TableParam;
            }
            else
            {
                // Declining the prompt yields an empty Table with no columns or rows rather than
                // null.
                return new Table();
            }
        }
    }
}
