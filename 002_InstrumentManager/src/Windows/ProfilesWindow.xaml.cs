/*
 * Code-behind for the profiles window, bound to the shared ApplicationModel singleton, letting the
 * user create, edit and delete profiles. Create and edit both set model.ManagedProfile before
 * opening a modal NewProfileWindow, so that dialog finds its profile on the shared model. Deletion
 * takes the grid's selected profile, picks a confirmation message by whether it has
 * configurations, refuses to remove the last profile, then deletes its configurations through the
 * DAO, removes the profile row and reloads data through a ProfilesViewModel.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using InstrumentManager.ViewModels;
using InstrumentManager.Properties;
using InstrumentManager.ProfileDb;
using System.Data.Entity.Core.Objects;
using InstrumentManager.UControls;
using Serilog;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for ProfilesWindow.xaml
    /// </summary>
    public partial class ProfilesWindow : Window
    {
        /// <summary>
        /// Only used after a deletion, to reload profile data through RetrieveDatabase.
        /// </summary>
        private readonly ProfilesViewModel pvm = new ProfilesViewModel();
        private readonly ApplicationModel model = ApplicationModel.Instance;
        public ProfilesWindow()
        {
            InitializeComponent();
            // Ctrl+N is bound to the same handler as the New button, so the shortcut and the
            // button behave identically.
            RoutedCommand newProfileCommand = new RoutedCommand();
            newProfileCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(newProfileCommand, NewProfileButton_Click));
            // XAML bindings resolve against the singleton model, the same object the dialogs read
            // ManagedProfile from.
            DataContext = model;
        }

        private void NewProfileButton_Click(object sender, RoutedEventArgs e)
        {
            // A fresh Profile is placed on the model so the dialog starts empty instead of showing
            // the last edited profile.
            model.ManagedProfile = new Profile();
            NewProfileWindow npw = new NewProfileWindow();
            npw.Owner = this;
            npw.ShowDialog();
        }

        private void EditProfileButton_Click(object sender, RoutedEventArgs e)
        {
            // The profile comes from the clicked button's DataContext, not from the grid
            // selection.
            Profile selectedItem = (sender as Button).DataContext as Profile;
            model.ManagedProfile = selectedItem;
            NewProfileWindow npw = new NewProfileWindow();
            npw.Owner = this;            
            bool? nullable = npw.ShowDialog();
            bool savePressed = false;
            
            // True only when the dialog returned false explicitly; a result of true or null skips
            // the reload.
            if (nullable.GetValueOrDefault() == savePressed && nullable.HasValue)
            {
                // The reload here goes through a new ProfilesViewModel rather than the pvm field.
                var  retrieveDb = new ProfilesViewModel();
                retrieveDb.RetrieveDatabase();
            }
        }

        private void DeleteProfileButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteHandler();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteHandler()
        {
            // Unlike editing, deletion acts on the grid's current selection; with nothing selected
            // the method returns silently.
            object selected = ProfilesDataGrid.SelectedItem;
            Profile profile = selected as Profile;

            if (profile == null)
            {
                return;
            }
            
            int configCount = 0;
            
            using (ProfileContext ctx = new ProfileContext())
            {
                // The count only decides which confirmation text, button label and icon are shown.
                configCount = ctx.Configurations.Where(e => e.ProfileId == profile.ProfileId).Count();
            }

            if (configCount == 0)
            {
                if (IMUtilities.ShowMessage(String.Format(Warnings.I007, profile.ProfileName),
                        Warnings.I015, Messages.Delete, Messages.Cancel, null,
                        MessageBoxImage.None, MessageBoxResult.None) == MessageBoxResult.No)
                    return;
            }
            else
            {
                if (IMUtilities.ShowMessage(String.Format(Warnings.I034, profile.ProfileName),
                        Warnings.I015, Messages.DeleteAll, Messages.Cancel, null,
                        MessageBoxImage.Exclamation, MessageBoxResult.None) == MessageBoxResult.No)
                    return;
            }

            // Checked after the confirmation: with a single profile left (Count 1) the delete is
            // refused, so at least one profile remains.
            if (model.MProfiles.Count < 2)
            {
                IMUtilities.ShowMessage(Warnings.I050, Warnings.I, null, null, null,
                    MessageBoxImage.Exclamation, MessageBoxResult.None);
                return;
            }

            try
            {
                List<ProfileDb.Configurations> configurations = null;
                using (ProfileContext ctx = new ProfileContext())
                {
                    configurations = ctx.Configurations.Where(e => e.ProfileId == profile.ProfileId).ToList();
                }

                if (configurations != null)
                {
                    foreach (var config in configurations)
                    {
                        // Each configuration is removed by Id before the profile row itself is
                        // removed.
                        ApplicationModel.Instance.configurationsDao.DeleteConfiguration(config.Id);
                    }
                }

                using (ProfileContext dbContext = new ProfileContext())
                {
                    dbContext.Profiles.Remove(dbContext.Profiles.Where(e => e.Id == profile.ProfileId).FirstOrDefault());
                    dbContext.SaveChanges();
                }

                pvm.RetrieveDatabase();
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so the caller still sees the failure.
                Log.ForContext<ProfilesWindow>().Error("ProfilesWindow::DELETE::"+ ex.Message);
                throw;
            }
        }
    }
}
