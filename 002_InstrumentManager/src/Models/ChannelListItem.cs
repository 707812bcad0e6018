/*
 * Holds a channel's id, name and flags for binding; only the active, detected and equalized flags
 * raise change notices when set.
 */
using InstrumentManager.Ext;
using System;

namespace InstrumentManager.Models
{
    public class ChannelListItem : ObservableObject, ICloneable
    {
        private bool isActive;
        private bool isDetected;
        private bool isEqualized;

        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get => isActive; set { isActive = value; OnPropertyChanged(); } }
        public bool IsDetected { get => isDetected; set { isDetected = value; OnPropertyChanged(); } }
        public bool IsEqualized { get => isEqualized; set { isEqualized = value; OnPropertyChanged(); } }
        public bool IsError { get; set; }

        /// <summary>
        /// A field-by-field copy; its flag setters notify only the new item, which has no listeners
        /// yet.
        /// </summary>
        public object Clone() => new ChannelListItem { Id = Id, Name = Name, IsActive = IsActive, IsDetected = IsDetected, IsEqualized = IsEqualized, IsError = IsError };
    }
}
