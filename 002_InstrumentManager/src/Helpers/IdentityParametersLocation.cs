using System;
using System.Collections.Generic;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// The parameters that hold an instrument's identity, which a configuration written to it keeps.
    /// Size is how many bytes the value takes at Addr in the legacy memory image; 0 when it is not
    /// stored there.
    /// </summary>
    public static class IdentityParametersLocation
    {
        public class Location
        {
            public string Name { get; set; }
            public int Addr { get; set; }
            public int Size { get; set; }
        }

        public static IEnumerable<Location> Get(int hwCode, Version firmware)
        {
            yield return new Location { Name = Methods.Constants.Parameter.HwCodeFromParameter };
            yield return new Location { Name = Methods.Constants.Parameter.SecondaryFirmwareVersionParameter };
        }
    }
}
