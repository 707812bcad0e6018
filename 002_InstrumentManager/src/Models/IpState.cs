/*
 * Lists IP states; No is zero, so an unset IpState reads as No.
 */
using InstrumentManager.Helpers;

namespace InstrumentManager.Models
{
    public enum IpState { No, AB, CD, Placeholder}
}
