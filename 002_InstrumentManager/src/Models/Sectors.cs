using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using static InstrumentManager.Models.FlashProgress;

namespace InstrumentManager.Models
{
    /* The idea of a SectorCollection is to have a simple way of transporting sectors between devices.
     * For that, each sector contains a list of generic options (globally defined) and a code representing
     * a versioning mechanism, which will tell how to consume the existing config bytes regardless of device.
     */

    [DataContract]
    public class Sector : ICloneable
    {
        /// <summary>
        /// Empty collections let Clone and AllTags read Tags and RawBytes. DataContractSerializer
        /// does not run constructors, so deserialized sectors get only what the data holds.
        /// </summary>
        public Sector()
        {
            Tags = new Dictionary<string, int>();
            RawBytes = new List<byte>();
        }

        [DataMember]
        public int Index { get; set; }
        [DataMember]
        public Dictionary<string, int> Tags { get; set; }
        [DataMember]
        public List<byte> RawBytes { get; set; }
        /// <summary>
        /// Gets or Sets whether the metric parameter attribute value for this sector changed
        /// and therefore, needs to be sent to the FW controller on next programming process.
        /// </summary>
        public bool MetricParameterChanged { get; set; }

        /// <summary>
        /// Tags and RawBytes are copied into new collections, so editing the clone leaves this
        /// sector untouched. MetricParameterChanged is not a data member: Clone keeps it,
        /// serialization drops it.
        /// </summary>
        public object Clone()
        {
            return new Sector
            {
                Index = Index,
                Tags = new Dictionary<string, int>(Tags),
                RawBytes = new List<byte>(RawBytes),

                MetricParameterChanged = MetricParameterChanged
            };
        }
    }

    [DataContract]
    public class SectorsCollection
    {
        [DataMember]
        public string FWPortName { get; set; }
        [DataMember]
        public string RecoveryFwFileName { get; set; }
        [DataMember]
        public FlashProcessSteps UpdateStep { get; set; }
        [DataMember]
        public bool IsLegacy { get; set; }

        [DataMember]
        public long SWCode { get; set; }
        [DataMember]
        public List<Sector> Sectors { get; set; }

        [IgnoreDataMember]
        public Dictionary<string, int> AllTags
        {
            get
            {
                var tags = new Dictionary<string, int>();

                // Sectors is null after the parameterless constructor, and an empty map is
                // returned then.
                if (Sectors == null)
                {
                    return tags;
                }

                foreach (var smpSector in Sectors)
                {
                    // On duplicate keys the earlier sector wins. For example, {"A":1} followed by
                    // {"A":2} gives A = 1.
                    tags = tags.Concat(smpSector.Tags)
                        .ToLookup(p => p.Key, p => p.Value)
                        .ToDictionary(p => p.Key, p => p.First());
                }

                return tags;
            }
        }

        /// <summary>
        /// The initializer runs only for instances built in code, because deserialization does not
        /// run it.
        /// </summary>
        [DataMember]
        public bool AttemptFastUpdate { get; set; } = true;
        /// <summary>
        /// Gets the range of versions that this Sector Collection can be applied, under the
        /// current instrument family.
        /// </summary>
        [DataMember]
        public VersionRange StartingFwFamilyVersion { get; internal set; }


        public SectorsCollection(bool isLegacy)
        {
            FWPortName = string.Empty;
            UpdateStep = FlashProcessSteps.Idle;
            IsLegacy = isLegacy;
            SWCode = 0;
            Sectors = new List<Sector>();
        }

        public SectorsCollection()
        {
        }
    }
}
