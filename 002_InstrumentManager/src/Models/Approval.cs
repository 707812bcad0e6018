/*
 * Models an approval entry identified by its code string, with an index, display name and two
 * metric flag values; equality and hashing use only the code, so entries differing in other fields
 * still match in sets and lookups.
 */
using System;
using System.Collections.Generic;

namespace InstrumentManager.Models
{
    public class Approval : ICloneable
    {
        public bool PasswordLoginPermitted { get; set; } = true;

        public Approval(int index, string code, int flagMetrico, string verboseName, int completeFlagMetrico = -1)
        {
            Index = index;
            Code = code;
            FlagMetrico = flagMetrico;
            VerboseName = verboseName;
            // The -1 default copies flagMetrico, e.g. (0, "A", 4, "name") gives
            // CompleteFlagMetrico 4.
            CompleteFlagMetrico = completeFlagMetrico == -1 ? flagMetrico : completeFlagMetrico;
        }

        public Approval()
        {
        }

        public string Code { get; private set; }
        public int FlagMetrico { get; private set; }
        public string VerboseName { get; private set; }
        public int Index { get; private set; }
        public int CompleteFlagMetrico { get; set; }

        public object Clone()
        {
            // The constructor does not set PasswordLoginPermitted, so the initializer copies it.
            return new Approval(Index, Code, FlagMetrico, VerboseName, CompleteFlagMetrico)
            {
                PasswordLoginPermitted = PasswordLoginPermitted
            };
        }

        public override bool Equals(object obj)
        {
            return obj is Approval other && Code == other.Code;
        }

        public override int GetHashCode()
        {
            var hashCode = 77431024;
            // Hashes only Code, matching Equals.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Code);
            return hashCode;
        }
    }
}
