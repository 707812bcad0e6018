/*
 * Defines the visibility-rule and option records of a parameter together with equality rules used
 * to compare or deduplicate them. ParameterOption's own Equals compares all three of its fields,
 * while the comparer classes match on narrower keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstrumentManager.Models
{
    public class ConditionalVisibility
    {
        public string Tag { get; set; }

        public List<double> Values { get; set; }

        public List<double> NotValues { get; set; }
    }

    internal class ConditionalVisibilityComparer : IEqualityComparer<ConditionalVisibility>
    {
        public bool Equals(ConditionalVisibility x, ConditionalVisibility y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x == null || y == null)
                return false;

            // Equality uses Tag and the ordered Values only, and NotValues plays no part; the
            // count check is a quick exit before the element-by-element comparison.
            if (x.Tag != y.Tag)
                return false;

            if (x.Values.Count != y.Values.Count)
                return false;

            return x.Values.SequenceEqual(y.Values);
        }

        public int GetHashCode(ConditionalVisibility condVisi)
        {
            if (condVisi == null)
                return 0;

            // Values are truncated to int and XORed, so order does not matter and equal sequences
            // hash alike; the two 19s cancel, so Values {1.7, 2.2} give hashId ^ 1 ^ 2, which is
            // hashId ^ 3.
            var hashId = condVisi.Tag?.GetHashCode() ?? 0;
            var hashValue = 19;

            foreach (var i in condVisi.Values)
                hashValue ^= (int)i;

            return hashId ^ hashValue ^ 19;
        }
    }

    public class ParameterOption
    {
        public string Name { get; set; }
        public string OpzParamName { get; set; }
        public long ActiveValue { get; set; }

        public override bool Equals(object obj)
        {
            var paramOption = obj as ParameterOption;

            return paramOption != null
&& Name == paramOption.Name
&& OpzParamName == paramOption.OpzParamName
                && ActiveValue == paramOption.ActiveValue;
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal options always hash
            // alike.
            return ((unchecked(1317986708 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Name)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OpzParamName)) * -1521134295 + ActiveValue.GetHashCode();
        }
    }

    internal class ParameterOptionComparer : IEqualityComparer<ParameterOption>
    {
        public bool Equals(ParameterOption x, ParameterOption y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x == null || y == null)
                return false;

            // Unlike ParameterOption.Equals, Name is ignored: options with the same OpzParamName
            // and ActiveValue match even if their names differ.
            if (x.OpzParamName != y.OpzParamName)
                return false;

            return x.ActiveValue == y.ActiveValue;
        }

        public int GetHashCode(ParameterOption paramOpt)
        {
            if (paramOpt == null)
                return 0;

            int hashio = paramOpt.OpzParamName?.GetHashCode() ?? 0;
            int hashValue = paramOpt.ActiveValue.GetHashCode();

            // The hash XORs only the two compared fields, keeping it consistent with Equals.
            return hashio ^ hashValue;
        }
    }
}
