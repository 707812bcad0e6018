/*
 * Describes one combo-box choice whose label and enabled state depend on the opened instrument's
 * legal mode. When SelectedIsLegal is true, a protected item is enabled only after software
 * authentication, and its label gets a prefix; otherwise it is enabled and shows its plain text.
 * Call Refresh after the legal mode or the authentication changes, since those are read on access
 * and no setter here raises notifications.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InstrumentManager.Ext;
using InstrumentManager.Models;

namespace InstrumentManager.Helpers
{
    public class TypeComboItem : ObservableObject {
        public string Tag { get; private set; }
        public string ResourceText { get; private set; }
        public int Value { get; private set; }
        public bool IsProtected{ get; set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// Recomputed from shared singletons on every read, so bindings only see a change after
        /// Refresh.
        /// </summary>
        public bool IsEnabled {
            get { 
                if (ApplicationModel.Instance.OpenedInstrument.SelectedIsLegal)
                {
                    return !IsProtected || PasswordHelper.Instance.IsSwAuthenticated;
                }
                else
                {
                    return true;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            OnPropertyChanged("IsEnabled");
            OnPropertyChanged("DisplayValue");
        }

        public string DisplayValue {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { 
                if (ApplicationModel.Instance.OpenedInstrument.SelectedIsLegal)
                {
                    if (!IsProtected)
                    {
                        return ResourceText;
                    }
                    // Example: protected item "Mode A" while unauthenticated shows "[Illegal]Mode
                    // A".
                    return IsEnabled ? ("[Legal]" + ResourceText) : ("[Illegal]" + ResourceText);
                }
                else
                {
                    return ResourceText;
                }
            }
        }
        public List<string> LegalsParameters {get; set;}
        public TypeComboItem(string tag, string text, int value, bool isProtected, bool isSelected, List<string> LegalsParameters = null) {
            Tag = tag;
            ResourceText = text;
            Value = value;
            IsProtected = isProtected;
            this.LegalsParameters = LegalsParameters;
            IsSelected = isSelected;
        }

        public TypeComboItem() {
        }
    }
}
