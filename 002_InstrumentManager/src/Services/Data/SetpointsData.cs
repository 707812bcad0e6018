/*
 * Serializable setpoint data for IServiceData, holding lists of integer setpoints keyed by
 * integer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using InstrumentManager.Interfaces;

namespace InstrumentManager.Services.Data;

[DataContract]
public class SetpointsData : IServiceData
{
    /// <summary>
    /// The setter is private, so only the constructor or the deserializer assigns it.
    /// </summary>
    [DataMember]
    public Dictionary<int, List<int>> SetPoints { get; private set; }
    
    public SetpointsData(Dictionary<int, List<int>> setpoints)
    {
        SetPoints = setpoints;
    }
    public SetpointsData()
    {
        // invoked by Json.net
    }
}
