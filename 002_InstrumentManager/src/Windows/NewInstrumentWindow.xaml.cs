/*
 * Dialog for building an Instrument from the shared catalogue by picking its name, firmware range,
 * hardware model, program, approval and options. Picking a name fills the firmware ranges. Picking
 * a range finds the catalogue entry with that name and starting version, then loads the model,
 * program, approval and option lists, restoring saved settings where it can. Changing the model,
 * program or approval rebuilds the options, because they are filtered by those three picks.
 * Confirming with the button or Return writes the choices onto that same catalogue object, saves
 * them as settings and exposes it through CreatedInstrument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using InstrumentManager.Configurations;
using InstrumentManager.Ext;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using Xceed.Wpf.Toolkit;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Logica di interazione per NewInstrumentWindow.xaml
    /// </summary>
    public partial class NewInstrumentWindow : Window
    {
        /// <summary>
        /// Shared application state; every lookup in this window reads its InstrumentList.
        /// </summary>
        private readonly ApplicationModel model = ApplicationModel.Instance;
        private readonly ConfigurationsHelper configurationHelper;
        /// <summary>
        /// Set to the configured catalogue entry on confirm and to null on cancel, for the caller
        /// to read after the dialog closes.
        /// </summary>
        public Instrument CreatedInstrument { get; private set; }
                
        public NewInstrumentWindow()
        {
            InitializeComponent();

            configurationHelper = model.configurationHelper;

            // The list shows each visible name once, in alphabetical order, although the catalogue
            // holds one entry per firmware range of that name.
            if (model.InstrumentList != null)
                listInstruments.ItemsSource = model.InstrumentList
                    .Where(p => !p.IsHidden)
                    .Select(p => p.Name)
                    .Distinct()
                    .OrderBy(p => p)
                    .ToList();

            // Return runs the same handler as the OK button, so it goes through the same checks on
            // the five lists.
            RoutedCommand newCmd = new RoutedCommand();
            newCmd.InputGestures.Add(new KeyGesture(System.Windows.Input.Key.Return));
            CommandBindings.Add(new CommandBinding(newCmd, NewInstrumentOkButton_Click));

            // With an empty catalogue there is nothing to confirm, and the saved instrument is not
            // restored.
            if (model.InstrumentList == null || model.InstrumentList.Count == 0)
            {
                NewInstrumentOkButton.IsEnabled = false;
                return;
            }

            // Restoring the saved name raises ListInstruments_SelectionChanged, which starts the
            // chain that fills and restores every other list.
            listInstruments.SelectedItem = Settings.Default.CInstrument;
        }

        private void NewInstrumentOkButton_Click(object sender, RoutedEventArgs e)
        {
            Instrument i = null;

            // Options are not part of this check, so confirming with no option selected is
            // allowed.
            if (listInstruments.SelectedIndex >= 0
                && listFirmwares.SelectedIndex >= 0
                && listPrograms.SelectedIndex >= 0
                && listLegals.SelectedIndex >= 0
                && listModels.SelectedIndex >= 0)
            {
                // A catalogue entry is identified by its name together with the start of its
                // firmware range.
                Version fromFw = (listFirmwares.SelectedValue as VersionRange).From;

                i = model.InstrumentList
                    .FirstOrDefault(x => x.Name == listInstruments.SelectedValue.ToString() && x.FirmwareFrom == fromFw);                

                if (i == null)
                    DialogResult = false;

                // This mutates the shared catalogue object rather than a copy, so the selections
                // stay on it after the window closes.
                CreateSelectedInstrument(i, fromFw);
            }
            else
            {
                Helpers.IMUtilities.ShowMessage(Warnings.E015);
                return;
            }

            CreatedInstrument = i;

            DialogResult = true;
        }

        private void CreateSelectedInstrument(Instrument i, Version fromFw)
        {
            i.SelectedFwVersion = fromFw;
            // The approval, hardware code and options below are stored as objects taken from the
            // instrument's own lists, found again from the displayed selections.
            i.SelectedProgram = Convert.ToInt32(listPrograms.SelectedValue);
            i.SelectedApproval = listLegals.SelectedValue as Approval;
            i.SelectedHwCode = i.HwCodes.FirstOrDefault(p => p.Model == listModels.SelectedValue.ToString());

            // Options are rebuilt from scratch on each confirm, so earlier selections on the same
            // catalogue object are dropped.
            i.SelectedOpzs = new List<Option>();

            foreach (Option o in listOptions.SelectedItems)
                i.SelectedOpzs.Add(o);

            //4° bit => Codice Misura
            if (i.SelectedHwCode.Model.ToUpper().Contains("MX30") || i.SelectedOpzs.Any(p => p.Name == "L"))
            {
                //Uso Codice Metrico
                i.SelectedApproval.CompleteFlagMetrico |= (1 << 2);
            }
            else
            {
                // The approval object is shared by every instrument that lists it, so a bit set
                // for an earlier instrument is cleared.
                i.SelectedApproval.CompleteFlagMetrico &= ~(1 << 2);
            }

            // The choices are persisted so that the next time this window opens, the loaders can
            // restore them through the Settings values they read.
            Helpers.SettingsHelper.SaveInstrumentSettings(i);
        }

        private void NewInstrumentCancelButton_Click(object sender, RoutedEventArgs e)
        {
            CreatedInstrument = null;
            DialogResult = false;
        }

        /// <summary>
        /// Rebuilds the firmware list whenever the name changes, including changes caused by the
        /// search box resetting the selection.
        /// </summary>
        private void ListInstruments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox list)
            {
                if (list.SelectedIndex < 0)
                    return;

                // The final descending sort decides the order, so the newest range is shown first;
                // the earlier ascending sort has no effect on it.
                List<VersionRange> versions = model.InstrumentList
                    .Where(x => !x.IsHidden && x.Name == listInstruments.SelectedValue.ToString())
                    .OrderBy(x => x.FirmwareFrom)
                    .Select(p => new VersionRange(p.FirmwareFrom, p.FirmwareTo))
                    .OrderByDescending(p => p.From)
                    .ToList();

                listFirmwares.ItemsSource = versions;

                // A name whose entries are all hidden yields no ranges, and confirming is blocked.
                if (versions.Count == 0)
                    NewInstrumentOkButton.IsEnabled = false;
                else
                {
                    NewInstrumentOkButton.IsEnabled = true;

                    SelectSavedFirmware(versions);
                }                    
            }
        }

        /// <summary>
        /// Controlla se è presente il CFw salvato, se presente seleziona la riga corrispondente
        /// </summary>
        /// <param name="fwList"></param>
        private void SelectSavedFirmware(List<VersionRange> fwList)
        {
            // Nothing is selected here when the saved version is empty or does not parse.
            if (!String.IsNullOrEmpty(Settings.Default.CFw))
            {
                Version parsedCFw;
                if (!Version.TryParse(Settings.Default.CFw, out parsedCFw))
                    return;
                VersionRange v;

                // Because the list runs newest first, overlapping ranges resolve to the one with
                // the highest start. For example, with ranges 2.0–2.9 and 1.0–1.9 and a saved 1.5,
                // the second range is picked.
                v = fwList.FirstOrDefault(p => p.From <= parsedCFw && p.To >= parsedCFw);

                if (v != null)
                {
                    // Clearing first leaves exactly one row selected. The new selection raises
                    // ListFirmwares_SelectionChanged, which loads the remaining lists.
                    listFirmwares.UnselectAll();
                    listFirmwares.SelectedItem = v;
                }
            }
        }

        private void ListFirmwares_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listFirmwares.SelectedValue != null && listFirmwares.SelectedIndex >= 0)
            {
                // This is the same name-and-start lookup used on confirm, so the lists shown match
                // the entry that will be configured.
                Instrument i = model.InstrumentList.FirstOrDefault(p => p.Name == listInstruments.SelectedValue.ToString()
                    && p.FirmwareFrom == (listFirmwares.SelectedValue as VersionRange).From);

                if (i == null)
                    return;

                // Models, programs and approvals are loaded before options because LoadOptions
                // filters on the current selection in those three lists.
                LoadModels(i);
                LoadPrograms(i);
                LoadLegals(i);
                LoadOptions(i);
            }
        }

        /// <summary>
        /// Carica i modelli dell'istrumento selezionato, visualizzando anche l'ultimo salvato in memoria
        /// </summary>
        /// <param name="instrument"></param>
        private void LoadModels(Instrument instrument)
        {
            // This is the instrument's own list, not a copy, so the removals below also take VP
            // models out of instrument.HwCodes for later lookups.
            List<HardwareCode> models = instrument.HwCodes;

            //I VP non sono compatibili in componenti Misura Sicurezza, li escludiamo
            foreach (int id in models.Where(p => p.Model.IndexOf("VP", StringComparison.OrdinalIgnoreCase) >= 0).Select(p => p.Code).ToList())
                models.Remove(models.FirstOrDefault(p => p.Code == id));

            if (models == null)
                return;

            // The list shows model names only; CreateSelectedInstrument and LoadOptions map a name
            // back to its HardwareCode by Model.
            listModels.ItemsSource = models.Select(p => p.Model).OrderBy(p => p).ToList();

            // If every model was a VP model, the list is empty and confirming is blocked.
            if (models.Count == 0)
            {
                NewInstrumentOkButton.IsEnabled = false;
                return;
            }

            // The saved value is a hardware code, so it is translated to that model's name to
            // match a list item; otherwise the first name alphabetically is selected.
            if (models.Any(p => p.Code == Settings.Default.CModel))
                listModels.SelectedItem = models.FirstOrDefault(p => p.Code == Settings.Default.CModel).Model;
            else
                listModels.SelectedIndex = 0;
        }

        private void LoadPrograms(Instrument instrument)
        {
            // Maps each program number to a display name, passing the number's own text as the
            // default for ExistingPrograms. ToDictionary throws if the instrument lists the same
            // number twice.
            Dictionary<long, string> dictPrograms = instrument.Programs.ToDictionary(p => p, p => Collections.ExistingPrograms.ValueOrDefault((Collections.Programs)(int)p, p.ToString()));

            if (dictPrograms == null)
                return;

            // Items are key/value pairs sorted by display name, not by number.
            listPrograms.ItemsSource = dictPrograms.OrderBy(p => p.Value).ToList();

            if (dictPrograms.Count == 0)
            {
                NewInstrumentOkButton.IsEnabled = false;
                return;
            }

            // The saved value is a program number, so the pair with that key is selected;
            // otherwise the first by name is selected.
            if (dictPrograms.ContainsKey(Settings.Default.CProgram))
                listPrograms.SelectedItem = dictPrograms.FirstOrDefault(p => p.Key == Settings.Default.CProgram);
            else
                listPrograms.SelectedIndex = 0;
        }

        private void LoadLegals(Instrument instrument)
        {
            List<Approval> approvals = instrument.Approvals;

            if (approvals == null)
                return;

            // Shows one approval per code, namely the one with the lowest Index. For example,
            // codes A(Index 3), B(1) and A(2) display as B, then A(2).
            listLegals.ItemsSource = approvals.OrderBy(p => p.Index).GroupBy(p => p.Code).Select(p => p.First()).ToList();

            if (approvals.Count == 0)
            {
                NewInstrumentOkButton.IsEnabled = false;
                return;
            }

            // Selecting the lowest-Index approval with the saved code picks the very instance
            // shown in the deduplicated list, so the selection matches a row.
            if (approvals.Select(p => p.Code).Contains(Settings.Default.CLegal))
                listLegals.SelectedItem = approvals.OrderBy(p => p.Index).FirstOrDefault(p => p.Code == Settings.Default.CLegal);
            else
                listLegals.SelectedIndex = 0;
        }
        
        private void LoadOptions(Instrument instrument)
        {
            // An empty Programs, Approvals or HWCodes list on an option means no restriction on
            // that pick. Otherwise the list must contain the current program, approval code or
            // model's hardware code.
            IEnumerable<Option> opzs = instrument.Opzs
                .Where(x => (x.Programs.Count == 0 || x.Programs.Any(y => y == (long)listPrograms.SelectedValue))

                && ( x.Approvals.Count == 0 || x.Approvals.Any(y => y == ((listLegals.SelectedValue as Approval).Code)))

                && (x.HWCodes.Count == 0 || x.HWCodes.Any(y => y == instrument.HwCodes.First(z => z.Model == listModels.SelectedValue as string).Code))
                );

            if (opzs == null)
                return;

            // The query is evaluated lazily. It is materialized here for display, and again on
            // each Any and First in the loop below, against the selections at that moment.
            listOptions.ItemsSource = opzs.OrderBy(p => p.Name).ToList();
            // Selection is cleared first, so any options picked by hand are replaced by the saved
            // set whenever the list is rebuilt.
            listOptions.SelectedIndex = -1;

            foreach (string sOpt in Settings.Default.COptions)
            {
                // Where yields the catalogue's Option objects themselves, so the item found here
                // is the same instance held in ItemsSource.
                if (opzs.Any(p => p.Name == sOpt))
                    listOptions.SelectedItems.Add(opzs.First(p => p.Name == sOpt));
            }
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filtering goes through the default view of the name list, so ItemsSource keeps every
            // name.
            ICollectionView itemsView = CollectionViewSource.GetDefaultView(listInstruments.ItemsSource);

            if (itemsView != null)
            {
                // Moving the selection to the first row reloads the firmware list and everything
                // after it for that name.
                listInstruments.SelectedIndex = 0;

                // Assigning Filter refreshes the view and applies SearchFilter.
                if (listInstruments.Items.Count > 0)
                    itemsView.Filter = SearchFilter;
                else
                    itemsView.Refresh();
            }
        }

        private void SearchModelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ICollectionView itemsView = CollectionViewSource.GetDefaultView(listModels.ItemsSource);

            if (itemsView != null)
            {
                // Resetting to the first model also reloads the options through
                // ListModels_SelectionChanged.
                listModels.SelectedIndex = 0;

                if (listModels.Items.Count > 0)
                    itemsView.Filter = SearchModelFilter;
            }
        }

        private bool SearchFilter(object filterObject)
        {
            // This is a case-insensitive substring match; an empty search text matches every name
            // because IndexOf of an empty string returns 0.
            return filterObject is string filter &&
                filter.IndexOf(SearchTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private bool SearchModelFilter(object filterObject)
        {
            return filterObject is string filter &&
                filter.IndexOf(SearchModelTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void ListModels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Waits until all four lists have a selection, because LoadOptions reads each of them.
            // During ListFirmwares_SelectionChanged this holds only once the approvals are set.
            if (listPrograms.SelectedItem != null
                && listLegals.SelectedItem != null
                && listModels.SelectedItem != null
                && listFirmwares.SelectedValue != null
                )
            {
                // Options are rebuilt from the catalogue entry for the current name and firmware
                // range, which restores the saved option set.
                Instrument i = model.InstrumentList.FirstOrDefault(p => p.Name == listInstruments.SelectedValue.ToString()
                        && p.FirmwareFrom == (listFirmwares.SelectedValue as VersionRange).From);

                LoadOptions(i);
            }
        }

        private void ListPrograms_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listPrograms.SelectedItem != null
                && listLegals.SelectedItem != null
                && listModels.SelectedItem != null
                && listFirmwares.SelectedValue != null
                )
            {
                // This is the same lookup as in ListModels_SelectionChanged, because options also
                // depend on the program.
                Instrument i = model.InstrumentList.FirstOrDefault(p => p.Name == listInstruments.SelectedValue.ToString()
                        && p.FirmwareFrom == (listFirmwares.SelectedValue as VersionRange).From);


                LoadOptions(i);
            }
        }

        private void ListLegals_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listPrograms.SelectedItem != null
                && listLegals.SelectedItem != null
                && listModels.SelectedItem != null
                && listFirmwares.SelectedValue != null
                )
            {
                // This is the same lookup again, because options also depend on the approval code.
                Instrument i = model.InstrumentList.FirstOrDefault(p => p.Name == listInstruments.SelectedValue.ToString()
                        && p.FirmwareFrom == (listFirmwares.SelectedValue as VersionRange).From);

                LoadOptions(i);
            }
        }

        private void ListOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listPrograms.SelectedItem != null && listLegals.SelectedItem != null)
            {
                List<Option> newOpzList = listOptions.ItemsSource.Cast<Option>().ToList();
                List<Option> selectedOptions = listOptions.SelectedItems.Cast<Option>().ToList();

                if (selectedOptions.Count == 0)
                    return;

                // The last entry of SelectedItems is taken as the option whose influences are
                // applied.
                Option opt = selectedOptions.Last();

                if (opt.Influences != null)
                {

                    // For example, if the option's influences name B with a non-zero value and C
                    // with zero, B becomes selected and C deselected, each only when it appears in
                    // the current list.
                    foreach (OptInfluence optinf in opt.Influences.Where(x => x.AppliedValue != 0))
                    {
                        if (newOpzList.Any(p => p.Id == optinf.Id))
                            listOptions.SelectedItems.Add(newOpzList.FirstOrDefault(p => p.Id == optinf.Id));
                    }

                    foreach (OptInfluence optinf in opt.Influences.Where(x => x.AppliedValue == 0))
                    {
                        if (newOpzList.Any(p => p.Id == optinf.Id))
                            listOptions.SelectedItems.Remove(newOpzList.FirstOrDefault(p => p.Id == optinf.Id));
                    }
                }
            }
        }
    }
}
