/*
 * Wraps a list of service data objects for serialization and pairs each data type with the service
 * type that handles it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using InstrumentManager.Interfaces;
using MoreLinq;

namespace InstrumentManager.Services.Data;

/// <summary>
/// KnownType lists the concrete IServiceData types, so the data contract serializer can resolve
/// entries in the interface-typed list.
/// </summary>
[KnownType(typeof(FormulasData))]
[KnownType(typeof(SetpointsData))]
[KnownType(typeof(PrinterData))]
[KnownType(typeof(JollyLangData))]
[DataContract]

public class CustomDataStore
{
    /// <summary>
    /// Each tuple is (data type, service type).
    /// </summary>
    public static List<(Type, Type)> ServicesDataTypes = new List<(Type, Type)>
    {
        (typeof(SetpointsData), typeof(SetpointsUploadService)),
        (typeof(FormulasData), typeof(FormulasUploadService)),
        (typeof(PrinterData), typeof(PrinterHeaderService)),
        (typeof(JollyLangData), typeof(JollyLanguageService))
    };
    
    [DataMember]
    public List<IServiceData> ServiceDatas {get;set;}

    public CustomDataStore(List<IServiceData> serviceDatas)
    {
        ServiceDatas = serviceDatas;
    }
    
    public CustomDataStore()
    {
        // invoked by Json.net
    }
}
