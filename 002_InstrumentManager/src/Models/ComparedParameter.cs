/*
 * Pairs two nullable values of one named parameter with their display strings and tab and group
 * placement for side-by-side comparison.
 */
namespace InstrumentManager.Models
{
    public class ComparedParameter
    {
        public int OrderId { get; set; }
        public string ParameterName { get; set; }
        public string TabName { get; set; }
        public string GroupName { get; set; }

        public double? Value1 { get; set; }
        public double? Value2 { get; set; }

        public string Display1 { get; set; }
        public string Display2 { get; set; }

        /// <summary>
        /// Lifted comparison: two nulls count as equal, and a null against any number counts as
        /// different.
        /// </summary>
        public bool IsDifferent => Value1 != Value2;
    }
}
