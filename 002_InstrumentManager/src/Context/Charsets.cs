/*
 * Entity holding a character set's name, file name, code and numeric encoding code, whose equality
 * and hashing depend on Id alone.
 */
namespace InstrumentManager.Context
{
    public class Charsets
    {
        public long Id { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(int.MaxValue)]
        public string Name { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(int.MaxValue)]
        public string Filename { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(int.MaxValue)]
        public string Code { get; set; }

        public long EncodingCode { get; set; }

        public override bool Equals(object obj)
        {
            Charsets other = obj as Charsets;
            // Instances with the same Id are equal even if every other property differs; a null or
            // non-Charsets argument gives false.
            return (other != null && (other.Id == this.Id));
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            // Equal Ids always yield equal hashes, consistent with Equals.
            return 0x7DB2A100 + Id.GetHashCode();
        }
    }
}
