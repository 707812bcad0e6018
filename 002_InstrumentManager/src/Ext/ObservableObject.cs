/*
 * Base class for bindable objects: a derived setter calls OnPropertyChanged with no argument, and
 * CallerMemberName supplies the calling property's name to the listeners.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace InstrumentManager.Ext
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
