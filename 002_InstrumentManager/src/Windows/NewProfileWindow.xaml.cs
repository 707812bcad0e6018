/*
 * Creates or edits a profile from the shared application model's ManagedProfile, with an optional
 * image. Loading an image sets newImg and shows a resized preview, and removing one clears newImg
 * and sets removeNewImage. Saving checks the name, then inserts or updates the database row. When
 * a new image was picked, it also writes that image under a time-based file name. It then reloads
 * the profiles view model and closes the dialog with a true result. The Return key runs the same
 * save handler as the button.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.IO;
using System.Drawing;
using InstrumentManager.Models;
using InstrumentManager.ViewModels;
using InstrumentManager.ProfileDb;
using InstrumentManager.Helpers;
using InstrumentManager.Properties;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for NewProfileWindow.xaml
    /// </summary>
    public partial class NewProfileWindow : Window
    {
        private readonly ApplicationModel model = ApplicationModel.Instance;

        private readonly ProfilesViewModel profilesVm = new ProfilesViewModel();

        /// <summary>
        /// Path of the image picked in this dialog. When empty, saving keeps the profile's existing
        /// image file name.
        /// </summary>
        private string newImg = string.Empty;

        /// <summary>
        /// Set by the remove button and cleared by loading an image. When true, saving stores null
        /// as Img whatever imgFile holds.
        /// </summary>
        private bool removeNewImage;

        /// <summary>
        /// Frees the GDI bitmap handle made by GetHbitmap in the load handler.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public NewProfileWindow()
        {
            InitializeComponent();

            // Binding a Return gesture to the save handler lets Enter save from anywhere in the
            // window.
            var cmd = new RoutedCommand();
            cmd.InputGestures.Add(new KeyGesture(Key.Return));
            CommandBindings.Add(new CommandBinding(cmd, SaveNewProfileButton_Click));

            // Form bindings target the singleton model, so typed values land in
            // model.ManagedProfile, which the save handler reads.
            DataContext = ApplicationModel.Instance;

            NewProfileNameTextBox.Focus();
        }

        private void SaveNewProfileButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(model.ManagedProfile.ProfileName))
            {
                IMUtilities.ShowMessage(Warnings.E017);
                return;
            }

            try
            {
                using (var profilesContext = new ProfileContext())
                {
                    // A ProfileId of zero or less marks a new profile. Only new profiles are
                    // checked for a duplicate name, so an edit can keep its own name.
                    if (model.ManagedProfile.ProfileId <= 0 && profilesContext.Profiles.Any(p => p.Name == model.ManagedProfile.ProfileName))
                    {
                        IMUtilities.ShowMessageError(Warnings.E018);
                        return;
                    }

                    string imgFile;

                    if (!string.IsNullOrEmpty(newImg))
                    {
                        var ext = System.IO.Path.GetExtension(newImg);

                        // The name is the current time to the second plus the picked file's
                        // extension.
                        imgFile = DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ext;
                    }
                    else
                        imgFile = model.ManagedProfile.ProfileImageFileName;

                    if (model.ManagedProfile.ProfileId <= 0)
                    {
                        // Id is the highest existing Id plus one, or 1 for an empty table. For
                        // example, Ids 1, 2 and 5 give 6.
                        profilesContext.Profiles.Add(new Profiles
                        {
                            Id = profilesContext.Profiles.Any() ? profilesContext.Profiles.Max(p => p.Id) + 1 : 1,
                            Name = model.ManagedProfile.ProfileName,
                            Notes = model.ManagedProfile.ProfileNotes,
                            Added = DateTime.Now,
                            Img = removeNewImage ? null : imgFile
                        });
                    }
                    else
                    {
                        // First throws if no row has this Id, and the catch below then shows the
                        // exception.
                        var profileToEdit = profilesContext.Profiles.First(p => p.Id == model.ManagedProfile.ProfileId);

                        profileToEdit.Name = model.ManagedProfile.ProfileName;

                        profileToEdit.Img = removeNewImage ? null : imgFile;

                        profileToEdit.Notes = model.ManagedProfile.ProfileNotes;
                    }

                    profilesContext.SaveChanges();

                    // Only an image picked in this dialog is written. It is resized to 120 by 60
                    // and saved in the profile images folder, which CreateDirectory makes if it is
                    // absent.
                    if (!string.IsNullOrEmpty(newImg))
                    {
                        Directory.CreateDirectory(Models.Constants.Paths.ProfileImages);

                        using (var srcImg = Image.FromFile(newImg))
                        using (var resizedImg = IMUtilities.ResizeImage(srcImg, 120, 60))
                            resizedImg.Save(System.IO.Path.Combine(Models.Constants.Paths.ProfileImages, imgFile));
                    }

                    profilesVm.RetrieveDatabase();

                    // Setting DialogResult closes the dialog and reports success to the caller.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                IMUtilities.ShowMessageException(ex);
            }
        }

        private void LoadImgButton_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                RestoreDirectory = true,

                Title = Messages.Open,

                Filter = $"{Messages.ImgFiles}|*.png;*.jpg;*.jpeg",

                Multiselect = false
            };

            // Cancelling the dialog leaves the earlier selection and preview unchanged.
            if (openFileDialog.ShowDialog() != true)
                return;

            newImg = openFileDialog.FileName;

            removeNewImage = false;

            using (var srcImg = Image.FromFile(newImg))
            using (var resizedImg = IMUtilities.ResizeImage(srcImg, 120, 60))
            {
                var hBitmap = resizedImg.GetHbitmap();
                try
                {
                    // Turns the GDI handle into a WPF BitmapSource. The finally block releases the
                    // handle even if the conversion throws.
                    PreviewImage.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }

        private void RemoveImgButton_Click(object sender, RoutedEventArgs e)
        {
            // With newImg empty, saving writes no file, and removeNewImage makes it store null as
            // the image.
            newImg = string.Empty;

            PreviewImage.Source = null;

            removeNewImage = true;
        }
    }
}
