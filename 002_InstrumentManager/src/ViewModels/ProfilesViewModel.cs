/*
 * Loads the user profiles from the profile database into ApplicationModel.Instance.MProfiles and
 * brings the image folder in line with them. CheckProfileExistence adds a default profile when the
 * table is empty. RetrieveDatabase rebuilds the shared profile collection, clears image references
 * whose files are gone, and then deletes image files that no loaded profile points to.
 */
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.ProfileDb;
using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;

namespace InstrumentManager.ViewModels
{
    public sealed class ProfilesViewModel
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckProfileExistence()
        {
            using (var context = new InstrumentManager.ProfileDb.ProfileContext())
            {
                // Only an empty table gets the default row, so once any profile exists, repeat
                // calls add nothing.
                if (!context.Profiles.Any())
                {
                    context.Profiles.Add(new Profiles
                    {
                        Id = 1,
                        Name = "Default Profile",
                        Img = string.Empty,
                        Notes = string.Empty,
                        Added = DateTime.Now
                    });

                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Creates a Profile Object and store all the profiles in the database to the ApplicationModel
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void RetrieveProfiles()
        {
            using (var context = new InstrumentManager.ProfileDb.ProfileContext())
            {
                // The collection is replaced rather than cleared, so anything still holding the
                // old instance does not see the reloaded profiles.
                ApplicationModel.Instance.MProfiles = new ObservableCollection<Profile>();

                // Rows are read untracked. The image check below therefore loads each affected row
                // again as a tracked entity, so that SaveChanges writes its cleared Img.
                foreach (Profiles row in context.Profiles.AsNoTracking())
                {
                    ApplicationModel.Instance.MProfiles.Add(new Profile(row));
                }

                foreach (var profile in ApplicationModel.Instance.MProfiles)
                {
                    if (!string.IsNullOrEmpty(profile.ProfileImageFileName))
                    {
                        if (!System.IO.File.Exists(profile.ProfileImageFullPath))
                        {
                            //If file doesn't exist clear the image from the database
                            profile.ProfileImageFileName = null;
                            InstrumentManager.ProfileDb.Profiles query = context.Profiles.First(c => c.Id == profile.ProfileId);
                            query.Img = null;
                        }
                    }
                }
                context.SaveChanges();
            }

            //Delete all old profile imgs
            try
            {
                string[] lpSavedImages = System.IO.Directory.GetFiles(Paths.ProfileImages);

                GC.Collect();
                GC.WaitForPendingFinalizers();

                for (var i = 0; i < lpSavedImages.Length; i++)
                {
                    var savedImage = lpSavedImages[i];
                    //Keep the images still used by a profile
                    if (ApplicationModel.Instance.MProfiles.All(p => p.ProfileImageFullPath != savedImage))
                    {
                        System.IO.File.Delete(savedImage);
                    }
                }
            }
            catch (Exception e)
            {
                Serilog.Log.ForContext<ProfilesViewModel>().Error("The Folder is busy" + e.Message);
            }
        }

        public void RetrieveDatabase()
        {
            RetrieveProfiles();
        }
    }
}
