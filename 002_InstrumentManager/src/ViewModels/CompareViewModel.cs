/*
 * Drives a window that compares two parameter sets, each taken either from a saved configuration
 * picked by browsing or from a connected instrument. SelectLocal and SelectConnected fill one of
 * two slots, a selected object plus its name-to-value dictionary, and drop any earlier result when
 * values arrive. ExecCompare builds the compared-parameter list on a background worker, and
 * FilterRows derives the displayed list from it according to the selected filter. PrintDiff prints
 * the displayed list, and setters raise change notifications, including for dependent read-only
 * properties, so bindings refresh.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace InstrumentManager.ViewModels
{
    public class CompareViewModel : ObservableObject
    {
        /// <summary>
        /// Instance used only for browsing saved configurations; connecting and comparing are
        /// called through the type itself.
        /// </summary>
        private readonly Comparer comparer;

        public readonly CompareWindow Owner;
        /// <summary>
        /// Read by FilterRows; changing it through SelectedFilter only notifies, so FilterRows must
        /// run afterwards for the shown list to change.
        /// </summary>
        private CompareFilter selectedFilter;

        /// <summary>
        /// Full comparison result; set to null whenever a slot receives new values, so a stale
        /// result is not kept.
        /// </summary>
        private List<ComparedParameter> comparedValues;
        /// <summary>
        /// Either the same list instance as comparedValues or a filtered copy of it, depending on
        /// the filter.
        /// </summary>
        private List<ComparedParameter> shownComparedValues;
        private Dictionary<string, double> values1;

        /// <summary>
        /// Holds either a Configuration or an Instrument; the text and comparison code branch on
        /// which one it is.
        /// </summary>
        private object selectedConfiguration1;

        private Dictionary<string, double> values2;

        private object selectedConfiguration2;

        private bool isBusy;

        public CompareViewModel(CompareWindow owner)
        {
            Owner = owner;
            // Starts as an empty list so PrintDiff warns instead of printing before any comparison
            // has run.
            ComparedValues = new List<ComparedParameter>();
            this.comparer = new Comparer();
        }

        public void PrintDiff()
        {
            // Emptiness is checked on the full result, while the list that gets printed is the
            // filtered one.
            if (this.ComparedValues != null && this.ComparedValues.Count != 0)
            {
                Printer.PrintDifferences(this.ShownComparedValues,
                                         this.SelectedConfiguration1,
                                         this.SelectedConfiguration2);
            }
            else
            {
                IMUtilities.ShowMessage(Warnings.I066);
            }
        }

        /// <summary>
        /// The slot is always overwritten with what Browse returns, but the previous result is
        /// cleared only when a dictionary of values came back.
        /// </summary>
        public async Task SelectLocal(ConfNumber confNumber)
        {
            (Configuration conf, Dictionary<string, double> values) = await comparer.Browse(Owner);
            if (confNumber == ConfNumber.First)
            {
                SelectedConfiguration1 = conf;
                Values1 = values;
                if (values != null)
                {
                    ComparedValues = null;
                }
            }
            else
            {
                SelectedConfiguration2 = conf;
                Values2 = values;
                if (values != null)
                {
                    ComparedValues = null;
                }
            }
        }

        /// <summary>
        /// Same slot handling as SelectLocal, except the selected object is the connected
        /// Instrument and the connect step receives this view model.
        /// </summary>
        public async Task SelectConnected(ConfNumber conf)
        {
            (Instrument instr, Dictionary<string, double> values) = await Comparer.Connect(this);
            if (conf == ConfNumber.First)
            {
                SelectedConfiguration1 = instr;
                Values1 = values;
                if (values != null)
                {
                    ComparedValues = null;
                }
            }
            else
            {
                SelectedConfiguration2 = instr;
                Values2 = values;
                if (values != null)
                {
                    ComparedValues = null;
                }
            }
        }

        /// <summary>
        /// DoWork runs off the UI thread and touches no bound property, while RunWorkerCompleted
        /// publishes the result and clears IsBusy; IsBusy is raised before the worker starts so the
        /// busy state covers the whole run.
        /// </summary>
        public void ExecCompare()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler((object o, DoWorkEventArgs e) =>
            {
                Instrument instrument1 = null;
                Instrument instrument2 = null;
                // Each slot resolves to an instrument: a Configuration gives its ConfInstrument,
                // an Instrument is used as is, and anything else leaves null.
                if (SelectedConfiguration1 is Configuration)
                {
                    instrument1 = (SelectedConfiguration1 as Configuration).ConfInstrument;
                }
                else if (SelectedConfiguration1 is Instrument)
                {
                    instrument1 = SelectedConfiguration1 as Instrument;
                }
                if (SelectedConfiguration2 is Configuration)
                {
                    instrument2 = (SelectedConfiguration2 as Configuration).ConfInstrument;
                }
                else if (SelectedConfiguration2 is Instrument)
                {
                    instrument2 = SelectedConfiguration2 as Instrument;
                }
                // The base comparison is driven by the first slot's instrument and both value
                // dictionaries; custom-tab rows are appended only when both sides resolved to
                // instruments.
                List<ComparedParameter> compList = Comparer.Compare(instrument1, Values1, Values2);
                if (instrument1 != null && instrument2 != null)
                {
                    foreach (var customInterface in instrument1.CustomTabValuesForCompare)
                    {
                        if (customInterface.Key != null)
                        {
                            // Entries are matched by the full runtime type name of their keys, so
                            // a key on the first instrument pairs with the first key of the same
                            // type on the second.
                            var otherInterface = instrument2.CustomTabValuesForCompare.FirstOrDefault(s => s.Key.GetType().ToString().Equals(customInterface.Key.GetType().ToString()));
                            // FirstOrDefault on a dictionary yields a default pair with a null Key
                            // when nothing matches, so this skips types present only on the first
                            // instrument.
                            if (otherInterface.Key != null)
                            {
                                // The matched key's own Compare receives the stored values of both
                                // instruments and its rows are appended after the base comparison
                                // rows.
                                foreach (var p in customInterface.Key.Compare(instrument1.CustomTabValuesForCompare[customInterface.Key], instrument2.CustomTabValuesForCompare[otherInterface.Key]))
                                {
                                    compList.Add(p);
                                }
                            }
                        }
                    }
                }
                // Handed over to the completion handler, which runs after DoWork finishes.
                e.Result = compList;
            });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object o, RunWorkerCompletedEventArgs e) =>
            {
                // The as cast yields null if the result is not a list of compared parameters.
                ComparedValues = (e.Result as List<ComparedParameter>);
                // Refiltering here keeps the shown list in step with the new result under the
                // current filter.
                FilterRows();
                IsBusy = false;
            });
            IsBusy = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// ShowAll shares the full list; any other filter value builds a new list with only rows
        /// whose IsDifferent is true, so 10 compared rows with 3 differences show 10 or 3.
        /// </summary>
        public void FilterRows()
        {
            switch (selectedFilter)
            {
                case CompareFilter.ShowAll:
                    ShownComparedValues = ComparedValues;
                    break;
                default:
                    ShownComparedValues = new List<ComparedParameter>(ComparedValues.Where(p => p.IsDifferent));
                    break;
            }
        }

        public CompareFilter SelectedFilter
        {
            get
            {
                return selectedFilter;
            }
            set
            {
                selectedFilter = value;
                OnPropertyChanged(nameof(SelectedFilter));
            }
        }

        /// <summary>
        /// Setting this does not refresh ShownComparedValues; that happens only through FilterRows.
        /// </summary>
        public List<ComparedParameter> ComparedValues
        {
            get
            {
                return comparedValues;
            }
            set
            {
                comparedValues = value;
                OnPropertyChanged(nameof(ComparedValues));
            }
        }

        /// <summary>
        /// Список параметров для отображения на вкладки.
        /// В зависимости от установленной фильтрации, может быть равен ComparedValues,
        /// либо только различающиеся
        /// </summary>
        public List<ComparedParameter> ShownComparedValues
        {
            get
            {
                return shownComparedValues;
            }
            set
            {
                shownComparedValues = value;
                OnPropertyChanged(nameof(ShownComparedValues));
            }
        }

        public Dictionary<string, double> Values1
        {
            get => values1;
            set
            {
                values1 = value;
                OnPropertyChanged(nameof(Values1));
            }
        }

        public object SelectedConfiguration1
        {
            get
            {
                return selectedConfiguration1;
            }
            // Three read-only properties derive from this slot, so each gets its own notification
            // for bindings to re-read it.
            set
            {
                selectedConfiguration1 = value;
                OnPropertyChanged(nameof(SelectedConfiguration1));
                OnPropertyChanged(nameof(IsSelectedConfiguration1));
                OnPropertyChanged(nameof(SelectedConfiguration1Text));
                OnPropertyChanged(nameof(BothConfigurationSelected));
            }
        }

        public bool IsSelectedConfiguration1 => SelectedConfiguration1 != null;

        /// <summary>
        /// For a configuration the text is instrument name, configuration name and notes joined by
        /// " - "; for a connected instrument it is the connected-to message with name and serial
        /// number; an empty slot gives an empty string and any other object gives Warnings.E.
        /// </summary>
        public string SelectedConfiguration1Text
        {
            get
            {
                if (!IsSelectedConfiguration1)
                {
                    return string.Empty;
                }
                if (SelectedConfiguration1 is Configuration)
                {
                    Configuration conf = SelectedConfiguration1 as Configuration;
                    return conf.ConfInstrument.Name + " - " + conf.ConfName + " - " + conf.ConfNotes;
                }
                else if (SelectedConfiguration1 is Instrument)
                {
                    Instrument instr = SelectedConfiguration1 as Instrument;
                    return Messages.ConnectedTo + " " + instr.Name + ", " + Messages.SerialNumber + " " + instr.SerialNumber;
                }
                return Warnings.E;
            }
        }

        public Dictionary<string, double> Values2
        {
            get => values2;
            set
            {
                values2 = value;
                OnPropertyChanged(nameof(Values2));
            }
        }

        public object SelectedConfiguration2
        {
            get
            {
                return selectedConfiguration2;
            }
            set
            {
                selectedConfiguration2 = value;
                OnPropertyChanged(nameof(SelectedConfiguration2));
                OnPropertyChanged(nameof(IsSelectedConfiguration2));
                OnPropertyChanged(nameof(SelectedConfiguration2Text));
                OnPropertyChanged(nameof(BothConfigurationSelected));
            }
        }

        public bool IsSelectedConfiguration2 => SelectedConfiguration2 != null;

        /// <summary>
        /// Same rules as SelectedConfiguration1Text, applied to the second slot.
        /// </summary>
        public string SelectedConfiguration2Text
        {
            get
            {
                if (!IsSelectedConfiguration2)
                {
                    return string.Empty;
                }
                if (SelectedConfiguration2 is Configuration)
                {
                    Configuration conf = SelectedConfiguration2 as Configuration;
                    return conf.ConfInstrument.Name + " - " + conf.ConfName + " - " + conf.ConfNotes;
                }
                else if (SelectedConfiguration2 is Instrument)
                {
                    Instrument instr = SelectedConfiguration2 as Instrument;
                    return Messages.ConnectedTo + " " + instr.Name + ", " + Messages.SerialNumber + " " + instr.SerialNumber;
                }
                return Warnings.E;
            }
        }

        /// <summary>
        /// True only when both slots hold an object; both slot setters raise its notification.
        /// </summary>
        public bool BothConfigurationSelected
        {
            get
            {
                return IsSelectedConfiguration1 && IsSelectedConfiguration2;
            }
        }

        /// <summary>
        /// True from the moment ExecCompare starts the worker until the completion handler has
        /// stored and filtered the result.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// First targets slot one; the select methods send every other value to slot two.
        /// </summary>
        public enum ConfNumber
        {
            First = 0,
            Second = 1
        }
    }
}
