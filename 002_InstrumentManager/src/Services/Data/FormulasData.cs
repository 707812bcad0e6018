/*
 * Holds formula data as a serializable IServiceData: formulas keyed by integer, each a list of
 * integer pairs, plus five lists of doubles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using InstrumentManager.Interfaces;

namespace InstrumentManager.Services.Data;

[DataContract]
public class FormulasData : IServiceData
{
    /// <summary>
    /// Setters are private, so values are assigned only by the constructor or by the deserializer.
    /// </summary>
    [DataMember]
    public Dictionary<int, List<Tuple<int, int>>> Formulas { get; private set; }
    [DataMember]
    public List<double> OPZWQMC_qtaTotaleCarico { get; private set; }
    [DataMember]
    public List<double> OPZWSCARP_scaricoParzialeFC { get; private set; }
    [DataMember]
    public List<double> Tolleranza { get; private set; }
    [DataMember]
    public List<double> Volo { get; private set; }
    [DataMember]
    public List<double> Lento { get; private set; }

    /// <summary>
    /// The argument order differs from the property order: tolleranza, volo and lento come before
    /// the two OPZW lists.
    /// </summary>
    public FormulasData(Dictionary<int, List<Tuple<int, int>>> formulas, 
        List<double> tolleranza,
        List<double> volo,
        List<double> lento,
        List<double> OPZWQMC_qtaTotaleCarico,
        List<double> OPZWSCARP_scaricoParzialeFC)
    {
        Formulas = formulas;
        Tolleranza = tolleranza;
        Volo = volo;
        Lento = lento;
        this.OPZWQMC_qtaTotaleCarico = OPZWQMC_qtaTotaleCarico;
        this.OPZWSCARP_scaricoParzialeFC = OPZWSCARP_scaricoParzialeFC;
    }
    
    public FormulasData()
    {
        // invoked by Json.net
    }
}
