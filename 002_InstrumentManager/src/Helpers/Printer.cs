/*
 * Builds and prints WPF flow documents for two reports. One lists the parameters of a single
 * configuration. The other compares parameter values side by side for two sources, each of which
 * may be an Instrument or a Configuration. Each public print method shows a PrintDialog first and
 * builds the document only after the user confirms. It then sends the document's DocumentPaginator
 * to the printer with a job description made from a resource string, the instrument names and the
 * current time. Each document is a title paragraph, a header table from GetConfigHeader or
 * GetCompareHeader, then the parameter tables, all sized from the shared fontSize.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Holds only static members, and its only shared state is the read-only fontSize. The methods
    /// need no setup, but they create WPF dialogs and document elements, so they must run on a WPF
    /// UI thread.
    /// </summary>
    public class Printer
    {
        #region Fields

        /// <summary>
        /// Base font size for table text in both reports. Tab title rows use fontSize + 2 and the
        /// compare column headers fontSize + 1, so changing this value scales all of them together.
        /// </summary>
        private static readonly double fontSize = 15;

        /// <summary>
        /// Builds a new Style on every read rather than caching one. It gives each header cell a
        /// black bottom border one unit thick, left-aligned text, 5/2 padding and the base font
        /// size. Its target type is TableCell, so it can only be assigned to table cells.
        /// </summary>
        private static System.Windows.Style CellStyle
        {
            get
            {
                System.Windows.Style style = new System.Windows.Style(typeof(TableCell));
                style.Setters.Add(new Setter(TableCell.BorderBrushProperty, Brushes.Black));
                style.Setters.Add(new Setter(TableCell.BorderThicknessProperty, new Thickness(0, 0, 0, 1)));
                style.Setters.Add(new Setter(TableCell.FontSizeProperty, fontSize));
                style.Setters.Add(new Setter(TableCell.TextAlignmentProperty, TextAlignment.Left));
                style.Setters.Add(new Setter(TableCell.PaddingProperty, new Thickness(5,2,5,2)));
                return style;
            }
        }

        #endregion

        #region Print Methods

        /// <summary>
        /// Marked NoInlining, like the builders below, so the JIT keeps it as its own method frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PrintDifferences(List<ComparedParameter> values, object conf1, object conf2)
        {
            PrintDialog printDiag = new PrintDialog();
            // ShowDialog returns a nullable bool, and anything but true means the dialog was
            // cancelled or closed. In that case nothing is built or printed.
            if (printDiag.ShowDialog() != true)
                return;
            FlowDocument document = GetCompareDocument(values, conf1, conf2);
            // The job description fills the compare-title resource with the two instrument names
            // and the current time. An Instrument supplies its own Name; anything else is tried as
            // a Configuration and its ConfInstrument name is used. If that cast gives null,
            // string.Format renders the missing name as empty text.
            printDiag.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator,
                            string.Format(InstrumentManager.Properties.Messages.Print_CompareTitle,
                            conf1 is Instrument ? (conf1 as Instrument).Name : (conf1 as Configuration)?.ConfInstrument.Name,
                            conf2 is Instrument ? (conf2 as Instrument).Name : (conf2 as Configuration)?.ConfInstrument.Name,
                            DateTime.Now));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PrintCurrentConfiguration(PrintConfigurationHelper printConf)
        {
            PrintDialog printDiag = new PrintDialog();
            // Same cancel rule as above: the document is only built after the user confirms the
            // dialog.
            if (printDiag.ShowDialog() != true)
                return;
            FlowDocument document = GetConfigurationDocument(printConf);
            // The job name uses the instrument of printConf.Conf, so Conf and its ConfInstrument
            // must be non-null when this is called.
            printDiag.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator,
                            string.Format(InstrumentManager.Properties.Messages.Print_ConfTitle, printConf.Conf.ConfInstrument.Name, DateTime.Now));
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Builds the single-configuration report: a title, the configuration header, and one
        /// bordered two-column table per ordinary tab, followed by any tables supplied by tabs with
        /// a custom upload interface. Tabs named "5" are left out of both passes.
        /// </summary>
        private static FlowDocument GetConfigurationDocument(PrintConfigurationHelper printConf)
        {
            FlowDocument doc = new FlowDocument();
            // A very large ColumnWidth stops the FlowDocument from splitting each page into
            // several narrow columns. The tables then span the full width inside the 50-unit page
            // padding.
            doc.ColumnWidth = 999999;
            doc.PagePadding = new Thickness(50);

            // The title paragraph is the configuration-title resource text followed by today's
            // date in long form, each on its own line. Margin 0 keeps it flush with the header
            // table below.
            string text = InstrumentManager.Properties.Messages.Print_ConfTitle + System.Environment.NewLine +
                    System.DateTime.Now.ToLongDateString() + System.Environment.NewLine;

            doc.Blocks.Add(new Paragraph(new Run(text)) { Margin = new Thickness(0) });
            doc.Blocks.Add(GetConfigHeader(printConf.Conf));
            Table t = null;
            TableColumn col1 = null;
            TableRowGroup tgroup = null;
            // The first pass handles ordinary tabs, those with no CustomUploadInterface; the
            // custom ones are printed by the second loop, after all ordinary tabs.
            foreach (Tab tab in printConf.Tabs.Where(p => p.Name != "5" && p.CustomUploadInterface == null))
            {
                t = new Table() { CellSpacing = 0, BorderThickness = new Thickness(1), BorderBrush = Brushes.Black };
                col1 = new TableColumn();
                // Column one is sized Auto to fit the parameter names, and column two holds the
                // values.
                col1.Width = GridLength.Auto;
                t.Columns.Add(col1);
                t.Columns.Add(new TableColumn());
                TableRow row = new TableRow();
                // The tab title row spans both columns with a grey background and a larger bold
                // font. It is always the first row group, and the emptiness check after the
                // parameter loop relies on that.
                row.Cells.Add(new TableCell(new Paragraph(new Run(tab.VerboseName))) { ColumnSpan = 2, Padding = new Thickness(5, 3, 5, 3), BorderThickness = new Thickness(0, 0, 0, 0.5), BorderBrush = Brushes.Black, 
                    FontSize = fontSize + 2, FontWeight = FontWeights.Bold, Background = Brushes.LightGray });
                
                tgroup = new TableRowGroup();
                tgroup.Rows.Add(row);
                t.RowGroups.Add(tgroup);


                // Records the group names already handled in this tab, so each group header
                // appears at most once per tab.
                List<string> groups = new List<string>();
                // Only parameters that are both visible and currently shown are printed. Sorting
                // by GroupName first keeps each group's parameters together, so its header lands
                // right before them; within a group the order is GroupIndex, then display name.
                // For example, GroupNames B, A, A print as header A, two A rows, header B, one B
                // row.
                foreach (Models.Parameter param in tab.Parameters.Where(p => p.IsVisible && p.IsCurrentlyShown)
                                                                    .OrderBy(p => p.GroupName).ThenBy(p => p.GroupIndex).ThenBy(p => IMUtilities.GetParameterVerbose(p)))
                {
                    if (!groups.Contains(param.GroupName))
                    {
                        // The printed group title comes from IMUtilities.ResxOrDefault with the
                        // Groups resource type. If that gives null or empty text, no header row is
                        // added, but the name is still recorded below so later parameters of the
                        // group don't retry it.
                        var curParamGroup = IMUtilities.ResxOrDefault(param.GroupName, typeof(Groups));
                        if (!string.IsNullOrEmpty(curParamGroup))
                        {
                            TableRow row2 = new TableRow();
                            row2.Cells.Add(new TableCell(new Paragraph(new Run(curParamGroup)))
                            {
                                ColumnSpan = 2, Padding = new Thickness(5, 3, 5, 3), BorderThickness = new Thickness(0, 0, 0, 0.5),
                                BorderBrush = Brushes.Black, FontSize = fontSize,
                                FontWeight = FontWeights.Bold
                            });
                            tgroup = new TableRowGroup();
                            tgroup.Rows.Add(row2);
                            t.RowGroups.Add(tgroup);
                        }

                        groups.Add(param.GroupName);
                    }

                    string paramDisplayString = IMUtilities.GetParameterVerbose(param);
                    TableCell nameCell = new TableCell(new Paragraph(new Run(paramDisplayString)))
                    {
                        // A left padding of 25 indents the parameter name under its group header.
                        Padding = new Thickness(25, 2, 5, 2),
                        BorderThickness = new Thickness(0, 0, 0, 0.5),
                        BorderBrush = Brushes.Black
                    };
                    // The value column shows the parameter's LabelValue text.
                    TableCell valueCell = new TableCell(new Paragraph(new Run(param.LabelValue)))
                    {
                        Padding = new Thickness(5, 2, 5, 2),
                        BorderThickness = new Thickness(0, 0, 0, 0.5),
                        BorderBrush = Brushes.Black
                    };
                    TableRow paramRow = new TableRow();
                    paramRow.FontSize = fontSize;
                    paramRow.Cells.Add(nameCell);
                    paramRow.Cells.Add(valueCell);
                    // Each parameter row goes into its own TableRowGroup, so the row group count
                    // grows by one for every printed parameter or group header.
                    tgroup = new TableRowGroup();
                    tgroup.Rows.Add(paramRow);
                    t.RowGroups.Add(tgroup);
                }                

                // If only the tab title group is present, no parameter passed the filter, so the
                // table is dropped and empty tabs never print. A group header is added only
                // together with a parameter row, so a count above one always means at least one
                // parameter.
                if (t.RowGroups.Count <= 1)
                    continue;

                doc.Blocks.Add(t);
            }

            // The second pass covers tabs with a custom interface. They print only when
            // ShouldBeShown is set, and they always come after all ordinary tabs, whatever their
            // place in Tabs.
            foreach (Tab tab in printConf.Tabs.Where(p => p.Name != "5" && p.CustomUploadInterface != null && p.ShouldBeShown))
            {
                // If the custom interface doesn't implement ICustomTabParameters, customTable
                // stays null and the tab is skipped. Otherwise the interface builds its own table
                // at the shared font size.
                var ictp = tab.CustomUploadInterface as ICustomTabParameters;
                Table customTable = null;
                if (ictp != null)
                    customTable = ictp.PrintParameters(fontSize);
                // Same rule as for ordinary tabs: a returned table with one row group or fewer
                // counts as empty and is left out.
                if (customTable != null && customTable.RowGroups.Count > 1)
                    doc.Blocks.Add(customTable);
            }

            return doc;
        }

        /// <summary>
        /// Builds the comparison report: a title, the three-column compare header, and one
        /// four-column table holding every ComparedParameter. Parameters are grouped first by tab
        /// and then by group, in the order each first appears in values. An empty list still prints
        /// the title and header, followed by a table with no tab sections.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static FlowDocument GetCompareDocument(List<ComparedParameter> values, object conf1, object conf2)
        {
            FlowDocument doc = new FlowDocument();
            // Same single-column layout and page padding as the configuration report.
            doc.ColumnWidth = 999999;
            doc.PagePadding = new Thickness(50);

            // The title is the compare-title resource text followed by today's long date.
            string text = Messages.Print_CompareTitle + System.Environment.NewLine +
                    System.DateTime.Now.ToLongDateString() + System.Environment.NewLine;

            doc.Blocks.Add(new Paragraph(new Run(text)) { Margin = new Thickness(0) });
            doc.Blocks.Add(GetCompareHeader(conf1, conf2));

            // A top margin of 20 separates the table from the header above. The columns are the
            // parameter name, the first source's value, the second source's value, and a fourth
            // column fixed at 35 units for the difference mark.
            Table t = new Table() { CellSpacing = 0, BorderThickness = new Thickness(1), BorderBrush = Brushes.Black, Margin = new Thickness(0, 20, 0, 0) };
            t.Columns.Add(new TableColumn()); // col 1
            t.Columns.Add(new TableColumn()); // col 2
            t.Columns.Add(new TableColumn()); // col 3
            TableColumn col1 = new TableColumn();
            col1.Width = new GridLength(35);
            t.Columns.Add(col1);
                        
            // Distinct keeps first-appearance order, so tabs print in the order their first
            // parameter appears. All parameters of a tab are gathered under its section even if
            // they are scattered through the list: tab names A, B, A give section A with two rows,
            // then B with one.
            foreach (var tab in values.Select(p => p.TabName).Distinct())
            {
                TableRowGroup tgroup = new TableRowGroup();

                TableRow row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run(tab)))
                {
                    // ColumnSpan 4 lets the tab title cover all four columns.
                    ColumnSpan = 4,
                    Padding = new Thickness(5, 3, 5, 3),
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    BorderBrush = Brushes.Black,
                    FontSize = fontSize + 2,
                    FontWeight = FontWeights.Bold,
                    Background = Brushes.LightGray
                });

                tgroup.Rows.Add(row);
                t.RowGroups.Add(tgroup);

                // Groups inside a tab are found the same way, in first-appearance order. A null or
                // empty group name gets no header row, but its parameters still print under the
                // tab, because the filter below matches the group name exactly.
                foreach (var group in values.Where(p => p.TabName == tab).Select(p => p.GroupName).Distinct())
                {
                    if (!string.IsNullOrEmpty(group))
                    {
                        TableRow groupRow = new TableRow();

                        groupRow.Cells.Add(new TableCell(new Paragraph(new Run(group)))
                        {
                            ColumnSpan = 4,
                            Padding = new Thickness(5, 3, 5, 3),
                            BorderThickness = new Thickness(0, 0, 0, 1),
                            BorderBrush = Brushes.Black,
                            FontSize = fontSize,
                            FontWeight = FontWeights.Bold
                        });

                        TableRowGroup groupGroup = new TableRowGroup();
                        groupGroup.Rows.Add(groupRow);
                        t.RowGroups.Add(groupGroup);
                    }

                    foreach (var param in values.Where(p => p.TabName == tab && p.GroupName == group))
                    {
                        TableRow addedRow = new TableRow();
                        addedRow.FontSize = fontSize;
                        
                        TableCell paramCell = new TableCell(new Paragraph(new Run(param.ParameterName)))
                        {
                            // A left padding of 20 indents names under the group header. Right
                            // borders draw the vertical lines between the first three columns; the
                            // difference cell has no right border because the table's own border
                            // closes the last column.
                            Padding = new Thickness(20, 2, 5, 2),
                            BorderThickness = new Thickness(0, 0, 1, 1),
                            BorderBrush = Brushes.Black
                        };                        
                        paramCell.TextAlignment = TextAlignment.Left;

                        TableCell par1Cell = new TableCell(new Paragraph(new Run(param.Display1)))
                        {
                            Padding = new Thickness(5, 2, 5, 2),
                            BorderThickness = new Thickness(0, 0, 1, 1),
                            BorderBrush = Brushes.Black
                        };
                        // Both value cells are right-aligned, so numbers in the two columns line
                        // up.
                        par1Cell.TextAlignment = TextAlignment.Right;
                        
                        TableCell par2Cell = new TableCell(new Paragraph(new Run(param.Display2)))
                        {
                            Padding = new Thickness(5, 2, 5, 2),
                            BorderThickness = new Thickness(0, 0, 1, 1),
                            BorderBrush = Brushes.Black
                        };
                        par2Cell.TextAlignment = TextAlignment.Right;

                        string diff;
                        // Only rows flagged IsDifferent show the Print_Different text; matching
                        // rows leave the last column blank.
                        if (param.IsDifferent)
                            diff = InstrumentManager.Properties.Messages.Print_Different;
                        else
                            diff = string.Empty;

                        TableCell diffCell = new TableCell(new Paragraph(new Run(diff)))
                        {
                            Padding = new Thickness(5, 2, 5, 2),
                            BorderThickness = new Thickness(0, 0, 0, 1),
                            BorderBrush = Brushes.Black
                        };
                        diffCell.TextAlignment = TextAlignment.Center;

                        addedRow.Cells.Add(paramCell);
                        addedRow.Cells.Add(par1Cell);
                        addedRow.Cells.Add(par2Cell);
                        addedRow.Cells.Add(diffCell);

                        TableRowGroup paramGroup = new TableRowGroup();
                        paramGroup.Rows.Add(addedRow);
                        t.RowGroups.Add(paramGroup);
                    }
                    
                }
            }
            // The single table is added once, after every tab section has been filled in.
            doc.Blocks.Add(t);

            return doc;
        }

        /// <summary>
        /// Builds the label/value header for one configuration: a title row spanning both columns,
        /// then rows for instrument model, firmware range, approval, program and options, in that
        /// order. Profile, configuration name and notes are added only when ConfId is not zero.
        /// Serial number and port are added only while ApplicationModel reports a connected
        /// instrument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Table GetConfigHeader(Configuration conf)
        {
            Instrument inst = conf.ConfInstrument;
            Table headerTable = new Table() { CellSpacing = 0 };
            headerTable.Columns.Add(new TableColumn());
            headerTable.Columns.Add(new TableColumn());
            TableRow headerRow = new TableRow() { FontSize = fontSize };
            // The title row is the Print_IdPars resource text with a fixed literal appended.
            headerRow.Cells.Add(new TableCell(new Paragraph(new Run(Messages.Print_IdPars + "Opzioni")))
            {
                Style = CellStyle,
                ColumnSpan = 2
            });
            TableRowGroup headerGroup = new TableRowGroup();
            headerGroup.Rows.Add(headerRow);
            headerTable.RowGroups.Add(headerGroup);
            // headerGroup is replaced once the title group is attached. The new group collects
            // every remaining row and is attached to the table at the end.
            headerGroup = new TableRowGroup();

            // instrument row
            TableRow row = new TableRow() { FontSize = fontSize };
            TableCellCollection cells = row.Cells;
            TableCell cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Instrum)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(inst.SelectedHwCode.Model)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);
            
            // Firmware
            row = new TableRow() { FontSize = fontSize };
            cells = row.Cells;
            cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Version)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            // Firmware shows FirmwareFrom and FirmwareTo separated by a single space.
            cell = new TableCell(new Paragraph(new Run(string.Format("{0} {1}", inst.FirmwareFrom, inst.FirmwareTo))));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // Approval
            row = new TableRow() { FontSize = fontSize };
            cells = row.Cells;
            cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Approval)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(inst.SelectedApproval.VerboseName)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // Program
            row = new TableRow() { FontSize = fontSize };
            cells = row.Cells;
            cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Program)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(inst.SelectedProgramMessage)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // Options
            row = new TableRow() { FontSize = fontSize };
            cells = row.Cells;
            cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Options)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            // Options are joined with a comma and a space; an empty SelectedOpzs gives an empty
            // cell.
            cell = new TableCell(new Paragraph(new Run(string.Join(", ", inst.SelectedOpzs))));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // configuration (if applicable)
            if (conf.ConfId != 0)
            {
                // Profile
                row = new TableRow() { FontSize = fontSize };
                cells = row.Cells;
                cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Profile)));
                cell.Style = CellStyle;
                row.Cells.Add(cell);
                cell = new TableCell(new Paragraph(new Run(conf.ConfProfile.ProfileName)));
                cell.Style = CellStyle;
                row.Cells.Add(cell);
                headerGroup.Rows.Add(row);

                // Configuration
                row = new TableRow() { FontSize = fontSize };
                cells = row.Cells;
                cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Conf)));
                cell.Style = CellStyle;
                row.Cells.Add(cell);
                cell = new TableCell(new Paragraph(new Run(conf.ConfName)));
                cell.Style = CellStyle;
                row.Cells.Add(cell);
                headerGroup.Rows.Add(row);
                
                // Details
                row = new TableRow() { FontSize = fontSize };
                cells = row.Cells;
                cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Details)));
                cell.Style = CellStyle;
                row.Cells.Add(cell);
                // Null or empty notes print as a dash, so the Details row is never blank.
                cell = new TableCell(new Paragraph(new Run(string.IsNullOrEmpty(conf.ConfNotes) ? "-" : conf.ConfNotes)));
                cell.Style = CellStyle;
                row.Cells.Add(cell);
                headerGroup.Rows.Add(row);
            }

            // add if an instrument is connected
            if (ApplicationModel.Instance.IsConnectedInstrument)
            {
                // Serial
                row = new TableRow() { FontSize = fontSize };
                cells = row.Cells;
                cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.SerialNumber)));
                cell.Style = CellStyle;
                row.Cells.Add(cell);
                cell = new TableCell(new Paragraph(new Run(inst.SerialNumber)));
                cell.Style = CellStyle;
                row.Cells.Add(cell);
                headerGroup.Rows.Add(row);

                // Port
                row = new TableRow() { FontSize = fontSize };
                cells = row.Cells;
                cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Port)));
                cell.Style = CellStyle;
                row.Cells.Add(cell);
                // The port name is read from inst.Serialport. This row, like the serial row above
                // it, only appears inside the connected-instrument branch.
                cell = new TableCell(new Paragraph(new Run(inst.Serialport.PortName)));
                cell.Style = CellStyle;
                row.Cells.Add(cell);
                headerGroup.Rows.Add(row);
            }

            headerTable.RowGroups.Add(headerGroup);

            return headerTable;
        }

        /// <summary>
        /// Builds the three-column header of the comparison: a label column and one column per
        /// source. Each source is read through its ConfInstrument when it is a Configuration.
        /// Otherwise it is read as an Instrument through a null-conditional cast, so a source of
        /// any other type gives null for each field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Table GetCompareHeader(object conf1, object conf2)
        {
            Table headerTable = new Table() { CellSpacing = 0 };
            headerTable.Columns.Add(new TableColumn());
            headerTable.Columns.Add(new TableColumn());
            headerTable.Columns.Add(new TableColumn());
            TableRowGroup headerGroup = new TableRowGroup();
            TableRow headerRow = new TableRow() { FontSize = fontSize };
            // The title row is the Print_IdPars resource text with a fixed literal appended,
            // spanning all three columns.
            headerRow.Cells.Add(new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Print_IdPars + "Differenze")))
            {
                Style = CellStyle,
                ColumnSpan = 3
            });
            headerGroup.Rows.Add(headerRow);

            // header with first/second conf and types
            headerRow = new TableRow() { FontSize = fontSize + 1, FontWeight = FontWeights.Bold };
            // The empty first cell sits above the label column, so the two source headings line up
            // with their values.
            headerRow.Cells.Add(new TableCell()
            {
                Style = CellStyle
            });
            headerRow.Cells.Add(new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Conf + "1")))
            {
                Style = CellStyle
            });
            headerRow.Cells.Add(new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Conf + "2")))
            {
                Style = CellStyle
            });
            headerGroup.Rows.Add(headerRow);

            TableRow row = new TableRow() { FontSize = fontSize };
            TableCellCollection cells = row.Cells;
            TableCell cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Print_Mode)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            // For the mode row, a Configuration source is labelled as loaded and anything else,
            // null included, as connected.
            cell = new TableCell(new Paragraph(new Run(conf1 is Configuration ? Messages.Print_Loaded : Messages.Print_Connected)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(conf2 is Configuration ? Messages.Print_Loaded : Messages.Print_Connected)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // instrument row
            row = new TableRow() { FontSize = fontSize };
            cells = row.Cells;
            cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Instrum)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(conf1 is Configuration ? (conf1 as Configuration).ConfInstrument.SelectedHwCode.Model : (conf1 as Instrument)?.SelectedHwCode.Model)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(conf2 is Configuration ? (conf2 as Configuration).ConfInstrument.SelectedHwCode.Model : (conf2 as Instrument)?.SelectedHwCode.Model)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // Firmware
            row = new TableRow() { FontSize = fontSize };
            cells = row.Cells;
            cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Version)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            // Firmware differs by source type: a Configuration shows its instrument's FirmwareFrom
            // and FirmwareTo separated by a space, while an Instrument shows its SelectedFirmware.
            cell = new TableCell(new Paragraph(new Run(conf1 is Configuration ? string.Format("{0} {1}", (conf1 as Configuration).ConfInstrument.FirmwareFrom, (conf1 as Configuration).ConfInstrument.FirmwareTo) : (conf1 as Instrument)?.SelectedFirmware)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(conf2 is Configuration ? string.Format("{0} {1}", (conf2 as Configuration).ConfInstrument.FirmwareFrom, (conf2 as Configuration).ConfInstrument.FirmwareTo) : (conf2 as Instrument)?.SelectedFirmware)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // Approval
            row = new TableRow() { FontSize = fontSize };
            cells = row.Cells;
            cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Approval)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(conf1 is Configuration ? (conf1 as Configuration).ConfInstrument.SelectedApproval.VerboseName : (conf1 as Instrument)?.SelectedApproval.VerboseName)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(conf2 is Configuration ? (conf2 as Configuration).ConfInstrument.SelectedApproval.VerboseName : (conf2 as Instrument)?.SelectedApproval.VerboseName)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // Program
            row = new TableRow() { FontSize = fontSize };
            cells = row.Cells;
            cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Program)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(conf1 is Configuration ? (conf1 as Configuration).ConfInstrument.SelectedProgramMessage : (conf1 as Instrument)?.SelectedProgramMessage)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(conf2 is Configuration ? (conf2 as Configuration).ConfInstrument.SelectedProgramMessage : (conf2 as Instrument)?.SelectedProgramMessage)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // Serial
            row = new TableRow() { FontSize = fontSize };
            cells = row.Cells;
            cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.SerialNumber)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            // A Configuration source shows a dash in place of a serial number.
            cell = new TableCell(new Paragraph(new Run(conf1 is Configuration ? "-" : (conf1 as Instrument)?.SerialNumber)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(conf2 is Configuration ? "-" : (conf2 as Instrument)?.SerialNumber)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // configuration (if applicable)
            row = new TableRow() { FontSize = fontSize };
            cells = row.Cells;
            cell = new TableCell(new Paragraph(new Run(InstrumentManager.Properties.Messages.Conf)));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            // Only a Configuration has a name for this row; any other source shows a dash.
            cell = new TableCell(new Paragraph(new Run(conf1 is Configuration ? (conf1 as Configuration).ConfName : "-")));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(conf2 is Configuration ? (conf2 as Configuration).ConfName : "-")));
            cell.Style = CellStyle;
            row.Cells.Add(cell);
            headerGroup.Rows.Add(row);

            // Unlike GetConfigHeader, every row here, the title included, sits in one row group.
            headerTable.RowGroups.Add(headerGroup);

            return headerTable;
        }

        #endregion
    }
}
