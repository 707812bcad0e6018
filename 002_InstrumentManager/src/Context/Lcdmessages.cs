/*
 * One LCD message with an English string and an int MaxLen. The constructor starts the link
 * collection empty, so a new message can be linked right away.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace InstrumentManager.Context
{
    public class Lcdmessages
    {
        public Lcdmessages()
        {
            this.InstrumentsLcdmessages = new HashSet<InstrumentsLcdmessage>();
        }

        public long Id { get; set; }

        [StringLength(int.MaxValue)]
        public string English { get; set; }

        public int MaxLen { get; set; }

        public virtual ICollection<InstrumentsLcdmessage> InstrumentsLcdmessages { get; set; }
    }
}
