/*
 * Link row pairing an instrument with an LCD message. Its keys are named IdInstrument and
 * IdMessage, not the InstrumentId pattern of the other link tables, and together they form the
 * primary key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class InstrumentsLcdmessage
    {
        [Key]
        [Column(Order = 0)]
        public long IdInstrument { get; set; }

        [Key]
        [Column(Order = 1)]
        public long IdMessage { get; set; }

        public virtual Instruments IdInstrumentNavigation { get; set; }

        public virtual Lcdmessages IdMessageNavigation { get; set; }
    }
}
