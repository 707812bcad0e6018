/*
 * Serializable printer data for IServiceData, holding a list of header and footer strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using InstrumentManager.Interfaces;

namespace InstrumentManager.Services.Data;

[DataContract]
public class PrinterData : IServiceData
{
    [DataMember]
    public List<string> PrinterHeadersFooters { get; set; }
    
    public PrinterData(List<string> printerHeadersFooters)
    {
        PrinterHeadersFooters = printerHeadersFooters;
    }
    
    public PrinterData()
    {
        // invoked by Json.net
    }
}
