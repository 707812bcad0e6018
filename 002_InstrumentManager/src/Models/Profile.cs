/*
 * Profile metadata, built empty or from a database row; the image path is derived from the stored
 * file name under the profile images folder.
 */
using System.IO;

namespace InstrumentManager.Models
{
    /// <summary>
    /// Class that holds the profile metadata
    /// </summary>
    public class Profile
    {
        public long ProfileId { get; set; }
        public string ProfileName { get; set; }
        public string ProfileNotes { get; set; }
        public string ProfileImageFileName { get; set; }
        /// <summary>
        /// Null for a null or empty file name, so callers can test for a missing image; otherwise
        /// the name is joined under the images folder.
        /// </summary>
        public string ProfileImageFullPath => string.IsNullOrEmpty(ProfileImageFileName) ? null : Path.Combine(Constants.Paths.ProfileImages, ProfileImageFileName);

        public Profile()
        {
        }

        /// <summary>
        /// Make profile instance out of DB profile
        /// </summary>
        public Profile(ProfileDb.Profiles profile)
        {
            ProfileId = profile.Id;
            ProfileName = profile.Name;
            ProfileNotes = profile.Notes;
            ProfileImageFileName = profile.Img;
        }

        public override string ToString() => ProfileName;
    }
}
