/*
 * Models one tab of instrument parameters and decides whether it is displayed and whether it holds
 * errors. ShouldBeShown combines the tab name, the access level from PasswordHelper, the
 * instrument's STATN parameter (reached through the first parameter) and the tab's own parameter
 * visibility. ContainsParameterErrors builds on ShouldBeShown.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Properties;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace InstrumentManager.Models
{
    public class Tab : INotifyPropertyChanged
    {
        public Tab()
        {
            // An empty collection lets ContainsParameterErrors enumerate Parameters before any
            // parameters are assigned.
            Parameters = new ObservableCollection<Parameter>();
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public long Index { get; set; }
        public ICustomUploadInterface CustomUploadInterface { get; set; }

        private ObservableCollection<Parameter> parameters;
        public ObservableCollection<Parameter> Parameters
        {
            get => parameters;
            set
            {
                parameters = value;
                OnPropertyChanged(nameof(Parameters));
                // ShouldBeShown is derived from the collection, so it is announced too. Adding
                // items to the existing collection raises neither event here.
                OnPropertyChanged(nameof(ShouldBeShown));
            }
        }

        public string VerboseName
        {
            get
            {
                return Name.ResxOrDefault(typeof(Messages));
            }
        }

        public bool ShouldBeShown
        {get
            {
                if(parameters == null) return false;
                if(!parameters.Any()) return false;

                var statnParameter = parameters.First().instrument.ParametersList.GetParameter("STATN");
                if (PasswordHelper.Instance.CanSeeEverything)
                {
                    return true;
                }

                // VERSIONS is shown when STATN is missing or not 2. When STATN is 2, the tab falls
                // through to the visible-parameter checks below.
                if(Name == "VERSIONS")
                {
                    if(statnParameter == null || statnParameter.CurrentIntValue != 2)
                    {
                        return true;
                    }
                }

                if (Name == "FAULTS")
                {
                    return false;
                }

                if(CustomUploadInterface != null)
                {
                    // A tab with a custom upload interface is shown only if it holds a visible,
                    // currently shown STATN parameter.
                    return Parameters.Any(p => p.Name == "STATN" && p.IsVisible && p.IsCurrentlyShown);
                }

                return Parameters.Any(p => p.IsVisible && p.IsCurrentlyShown);
            }
        }

        public bool ContainsParameterErrors
        {
            get
            {
                if (ShouldBeShown)
                {
                    // Custom-interface errors count only for a shown tab. The plain CorrectValue
                    // check runs in both branches.
                    var customTabParameters = CustomUploadInterface as ICustomTabParameters;
                    if (customTabParameters != null && customTabParameters.AnyParameterError())
                        return true;

                    return Parameters.Any(p => !p.CorrectValue);
                }
                return Parameters.Any(p => !p.CorrectValue);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        
        }
    }
}
