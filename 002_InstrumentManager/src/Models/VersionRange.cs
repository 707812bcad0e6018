/*
 * Pairs two System.Version bounds as serialized data members, changeable after construction only
 * within this assembly.
 */
using System;
using System.Runtime.Serialization;

namespace InstrumentManager.Models
{
    [DataContract]
    public sealed class VersionRange
    {
        public VersionRange(Version from, Version to)
        {
            this.From = from;
            this.To = to;
        }

        [DataMember]
        public Version From { get; internal set; }

        [DataMember]
        public Version To { get; internal set; }
    }
}
