/*
 * Runs the connection window's start-up once it loads, and defines the codes it reports when it
 * closes. On load it takes the view model from the DataContext and zeroes both progress bars. It
 * then forwards the sectors manager's progress events into view-model percentages. Finally it
 * either searches the serial ports for an instrument or, when one is already connected and a
 * direct upload was asked for, uploads the opened instrument's configuration.
 */
using System.Threading.Tasks;
using System.Windows;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.ViewModels;

namespace InstrumentManager.Windows
{
    public partial class ConnectionWindow : Window
    {
        /// <summary>
        /// Exit resulting code after window close request
        /// </summary>
        public enum ExitCodeType
        {
            /// <summary>
            /// Zero is the enum's default value, so an exit code that was never assigned reads as
            /// None.
            /// </summary>
            None = 0,
            New = 1,
            Download = 2,
            Upload = 3,
            Connect = 4,
            SaveToFile = 5,
            UploadedMigrated = 6
        }

        /// <summary>
        /// Upload Result enum 
        /// </summary>
        public enum UploadResult
        {
            ERROR,
            MIGRATED,
            UPLOADED
        }

        #region Async methods

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This cast throws if the DataContext is not this view model type. It must come before
            // the subscriptions, because both lambdas read viewModel.
            viewModel = (ConnectionWindowViewModel)DataContext;
            viewModel.CurrentProgress = 0;
            viewModel.CurrentMinorProgress = 0;

            // The event args must be ProgressEventArgs: with any other type the 'as' cast yields
            // null and reading CurrentValue throws. The '!' only silences the compiler warning.
            sectorsManager.ProgressChangedRequest += (o, ea) => viewModel.CurrentProgress = SectorsManager.GetProgressPercentage(progressInstrument, (ea as ProgressEventArgs)!.CurrentValue, viewModel.CurrentProgress);
            sectorsManager.MinorProgressChangedRequest += (o, ea) => viewModel.CurrentMinorProgress = SectorsManager.GetMinorProgressPercentage((ea as ProgressEventArgs)!.CurrentValue, viewModel.CurrentMinorProgress);

            // The branches exclude each other, so a connected instrument without directUpload
            // starts no work at all on load.
            if (model.IsConnectedInstrument == false)
                await SearchInstrumentOnSerial();
            else if (directUpload)
                await UploadConfiguration(model.OpenedInstrument);
        }

        private async Task SearchInstrumentOnSerial()
        {
            await viewModel.SearchForSerialIdentities();
        }

        #endregion
    }
}
