/*
 * Serializable language data held as IServiceData: an active encoding number and user messages
 * keyed by integer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using InstrumentManager.Interfaces;

namespace InstrumentManager.Services.Data;

[DataContract]
internal class JollyLangData : IServiceData
{
    [DataMember]
    public int ActiveEncoding { get; set; }
    [DataMember]
    public Dictionary<int, string> UserMessages { get; set; }

    public JollyLangData(int activeEncoding, Dictionary<int, string> userMessages)
    {
        ActiveEncoding = activeEncoding;
        UserMessages = userMessages;
    }
    
    public JollyLangData()
    {
        // invoked by Json.net
    }
}
