/*
 * Holds the state of a download confirmation dialog for a bound view: a downloading flag, the
 * received and total amounts, and an integer percentage. Each setter stores its value and raises a
 * change notification every time, even when the value is unchanged. Nothing here derives the
 * percentage from received and total, so whoever drives the dialog sets each value.
 */
using InstrumentManager.Ext;

namespace InstrumentManager.ViewModels
{


    public class DownloadConfirmDialogViewModel : ObservableObject
    {
        bool isDownloadingUpdates;
        public bool IsDownloadingUpdates
        {
            get => isDownloadingUpdates;
            set
            {
                isDownloadingUpdates = value;

                OnPropertyChanged(nameof(IsDownloadingUpdates));
            }
        }


        double updateDownloadReceived;
        public double UpdateDownloadReceived
        {
            get => updateDownloadReceived;
            set
            {
                updateDownloadReceived = value;
                OnPropertyChanged(nameof(UpdateDownloadReceived));
            }
        }

        double updateDownloadTotal;
        public double UpdateDownloadTotal
        {
            get => updateDownloadTotal;
            set
            {
                updateDownloadTotal = value;
                OnPropertyChanged(nameof(UpdateDownloadTotal));
            }
        }

        int updateDownloadPerc;
        public int UpdateDownloadPerc
        {
            get => updateDownloadPerc;
            set
            {
                updateDownloadPerc = value;
                OnPropertyChanged(nameof(UpdateDownloadPerc));
            }
        }


        /// <summary>
        /// Leaves every value at its default: not downloading, and zero for received, total and
        /// percentage.
        /// </summary>
        public DownloadConfirmDialogViewModel()
        {
        }
    }
}
