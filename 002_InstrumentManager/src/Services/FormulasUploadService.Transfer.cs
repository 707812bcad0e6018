/*
 * Part of the formulas upload service that handles moving formula data to and from an instrument
 * over Modbus and saving and comparing it. SaveParameters persists every populated parameter
 * group. Compare turns two formula dictionaries into paired rows for a side-by-side view.
 * PopulateServicePanel adds the step-count box and the edit-steps button. The progress events
 * report transfer progress to whoever subscribes.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using MoreLinq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.Services
{
    partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
    {
        #region Private Fields

        private readonly ModbusHelper modbus = new ModbusHelper();
        private readonly ApplicationModel model = ApplicationModel.Instance;
        private readonly ParameterHelper parameterHelper = new ParameterHelper();
        private readonly ParameterBodyguard parameterBodyguard = new ParameterBodyguard();

        private List<System.Windows.Controls.DataGrid> OptionsDataGrids = new List<System.Windows.Controls.DataGrid>();

        /// <summary>
        /// Holds formula values read from the instrument, keyed by an int, with a list of int pairs
        /// for each key.
        /// </summary>
        private Dictionary<int, List<Tuple<int, int>>> formulasReadValues = new Dictionary<int, List<Tuple<int, int>>>();

        private List<double> lentoReadValues = new List<double>();
        private List<double> tolleranzaReadValues = new List<double>();
        private List<double> voloReadValues = new List<double>();
        private List<double> OPZWQMC_readValues = new List<double>();
        private List<double> OPZWSCARP_readValues = new List<double>();

        #endregion Private Fields

        #region Protected Properties

        /// <summary>
        /// Virtual, so a derived service can change how many formulas it handles.
        /// </summary>
        protected virtual int numberOfFormulas { get; } = 99;

        #endregion Protected Properties

        #region Public Methods

        public void SaveParameters()
        {
            // A group that has not been built yet is null and is skipped, so this can run before
            // every tab has been populated. The groups are saved in a fixed order: the nested
            // Parameters lists, then the OPZWQMC, OPZWSCARP, Tolleranza, Volo and Lento groups.
            if (Parameters != null)
            {
                foreach (var parameterList in Parameters)
                {
                    foreach (var parameter in parameterList)
                    {
                        parameter.SaveParameter();
                    }
                }
            }

            if (OPZWQMC_qtaTotaleCarico != null)
            {
                foreach (var parameter in OPZWQMC_qtaTotaleCarico)
                {
                    parameter.SaveParameter();
                }
            }

            if (OPZWSCARP_scaricoParzialeFC != null)
            {
                foreach (var parameter in OPZWSCARP_scaricoParzialeFC)
                {
                    parameter.SaveParameter();
                }
            }

            if (Tolleranza != null)
            {
                foreach (var parameter in Tolleranza)
                {
                    parameter.SaveParameter();
                }
            }

            if (Volo != null)
            {
                foreach (var parameter in Volo)
                {
                    parameter.SaveParameter();
                }
            }

            if (Lento != null)
            {
                foreach (var parameter in Lento)
                {
                    parameter.SaveParameter();
                }
            }
        }


        public ObservableCollection<ComparedParameter> Compare(Object Conf1, Object Conf2)
        {
            // Both arguments must be dictionaries of int keys to lists of (int, double) tuples.
            // Any other type, or a null, falls through to the empty collection returned at the
            // end.
            if (Conf1 != null && Conf2 != null && Conf1 is Dictionary<int, List<Tuple<int, double>>> && Conf2 is Dictionary<int, List<Tuple<int, double>>>)
            {
                Dictionary<int, List<Tuple<int, double>>> conf1 = Conf1 as Dictionary<int, List<Tuple<int, double>>>;
                Dictionary<int, List<Tuple<int, double>>> conf2 = Conf2 as Dictionary<int, List<Tuple<int, double>>>;

                var parameters = new ObservableCollection<ComparedParameter>();

                int orderId = 0;

                // Only the keys of conf1 are walked. conf2 must contain each of those keys with at
                // least as many entries, or the lookups below throw.
                foreach (var key in conf1)
                {
                    int index = 0;
                    foreach (var item in key.Value)
                    {
                        // Each tuple gives two rows with consecutive OrderIds. For example, the
                        // first entry of key 0 gives row 0, showing Item2 under the FormulaStep
                        // label in group "01" as step "01". It also gives row 1, showing Item1
                        // under the ProductIndex label.
                        parameters.Add(new ComparedParameter
                        {
                            OrderId = orderId++,
                            TabName = Messages.Formule,
                            GroupName = string.Format(Messages.FormulaGroupName, (key.Key + 1).ToString("00")),
                            ParameterName = string.Format("{0} {1:00}", Messages.FormulaStep, (index + 1)),
                            Value1 = item.Item2,
                            Display1 = item.Item2.ToString(),
                            Value2 = conf2[key.Key].ElementAt(index).Item2,
                            Display2 = conf2[key.Key].ElementAt(index).Item2.ToString()
                        });

                        parameters.Add(new ComparedParameter
                        {
                            OrderId = orderId++,
                            TabName = Messages.Formule,
                            GroupName = string.Format(Messages.FormulaGroupName, (key.Key + 1).ToString("00")),
                            ParameterName = string.Format("{0} {1:00}", Messages.ProductIndex, (index + 1)),
                            Value1 = item.Item1,
                            Display1 = item.Item1.ToString(),
                            Value2 = conf2[key.Key].ElementAt(index).Item1,
                            Display2 = conf2[key.Key].ElementAt(index).Item1.ToString()
                        });

                        index++;
                    }
                }

                return parameters;
            }

            return new ObservableCollection<ComparedParameter>();
        }

        private async Task<byte[]> ReadRawDataFromInstrument(ushort command)
        {
            // Returns the bytes that EditMem produces for the command, without changing them.
            return await EditMem(command);
        }

        private async Task WriteRawDataToInstrument(ushort command, byte[] data)
        {
            // Sends the bytes on the instrument's serial port, passing its Echo register setting
            // to SendFunction.
            await modbus.SendFunction(Instrument.Serialport, command, data, Instrument.Regs.Echo);
        }

        /// <summary>
        /// The step count, taken once its box has lost the focus and the bodyguard has checked it (a
        /// formula's 256-byte block holds 32 steps), and the button that turns step editing on and off.
        /// </summary>
        public void PopulateServicePanel(StackPanel servicePanel)
        {
            // With OPZWSCARI set, both the maximum and the shown value are halved. For example, a
            // formulaProductStep of 20 is shown as 10, with a maximum of 16 instead of 32.
            var steps = new Parameter(Instrument) { Name = Messages.FormulaStep, TypeNumber = 0, IsVisible = true, Min = "1", Max = (32 / (OPZWSCARI ? 2 : 1)).ToString() };
            steps.SetCurrentValue(formulaProductStep / (OPZWSCARI ? 2 : 1));
            var stepsBox = new TextBox { MinWidth = 50, ToolTip = Messages.FormulaStep };
            // The binding is OneWay, so what the user types does not reach steps through the
            // binding. The focus handler below deals with that input instead.
            stepsBox.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(nameof(Parameter.CurrentValue)) { Source = steps, Mode = System.Windows.Data.BindingMode.OneWay });
            stepsBox.LostKeyboardFocus += (s, e) =>
            {
                // The bodyguard check runs first, and only then is HandleMahprUserChange told
                // about the change under the "AreFormulasDone" property name.
                parameterBodyguard.TextBox_LostFocus(s, e);
                HandleMahprUserChange(steps, new System.ComponentModel.PropertyChangedEventArgs("AreFormulasDone"));
            };
            var editSteps = new Button { Content = Messages.Edit };
            editSteps.Click += EditFStepButton_Click;
            servicePanel.Children.Add(stepsBox);
            servicePanel.Children.Add(editSteps);
        }

        #endregion Public Methods

        public event System.EventHandler ProgressChangedRequest;
        /// <summary>
        /// Does nothing when no handler is attached. The event is declared as a plain EventHandler,
        /// so handlers must cast the arguments to ProgressEventArgs to read the value.
        /// </summary>
        public void OnProgressChangedRequest(double value) => ProgressChangedRequest?.Invoke(this, new ProgressEventArgs(value));
        public event System.EventHandler MinorProgressChangedRequest;
        /// <summary>
        /// Same as above, but for the minor progress indicator.
        /// </summary>
        public void OnMinorProgressChangedRequest(double val) => MinorProgressChangedRequest?.Invoke(this, new ProgressEventArgs(val));
    }
}
