/*
 * Immutable triple of integers that addresses a context, parsed from and printed as
 * CONTEXT[a][b][c]. Equality compares all three values, so two separately built instances with the
 * same numbers are equal.
 */
using System;

namespace CalMAN_Workflow
{
    public class WorkflowContextIndex
    {
        public readonly int Index1;
        public readonly int Index2;
        public readonly int Index3;

        public WorkflowContextIndex(int Index1, int Index2, int Index3)
        {
            this.Index1 = Index1;
            this.Index2 = Index2;
            this.Index3 = Index3;
        }

        /// <summary>
        /// All three strings are parsed even after one has failed. newIndex stays null unless every
        /// string is a valid int.
        /// </summary>
        public static bool TryParse(string index1, string index2, string index3, out WorkflowContextIndex newIndex)
        {
            newIndex = null;
            bool result = true;
            int int_1;
            if (!int.TryParse(index1, out int_1))
            {
                result = false;
            }
            int int_2;
            if (!int.TryParse(index2, out int_2))
            {
                result = false;
            }
            int int_3;
            if (!int.TryParse(index3, out int_3))
            {
                result = false;
            }
            if (result)
            {
                newIndex = new WorkflowContextIndex(int_1, int_2, int_3);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splitting on both brackets and dropping empty parts turns "CONTEXT[1][2][3]" into
        /// CONTEXT, 1, 2, 3. The prefix is upper-cased and trimmed, so "context [1][2][3]" parses
        /// too. Any other prefix, or a part count other than four, fails. Output from ToString
        /// parses back to an equal index.
        /// </summary>
        public static bool TryParse(string path, out WorkflowContextIndex newIdex)
        {
            newIdex = null;
            var strings = path.Split(new [] {'[', ']'}, StringSplitOptions.RemoveEmptyEntries);
            if(strings.Length == 0)
            {
                return false;
            }
            var type = strings[0].ToUpper().Trim();
            WorkflowContextIndex retVal;
            if ("CONTEXT" == type && 4 == strings.Length && TryParse(strings[1], strings[2], strings[3], out retVal))
            {
                    newIdex = retVal;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The casts to object keep the null tests from calling this operator recursively.
        /// </summary>
        public static bool operator ==(WorkflowContextIndex lhObj, WorkflowContextIndex rhObj)
        {
            if((object)lhObj == null || (object)rhObj == null)
            {
                //IsEqual if both null
                return (object)lhObj == (object)rhObj;
            }
            if (lhObj.Index1 != rhObj.Index1)
            {
                return false;
            }
            if (lhObj.Index2 != rhObj.Index2)
            {
                return false;
            }
            if (lhObj.Index3 != rhObj.Index3)
            {
                return false;
            }
            return true;
        }

        public static bool operator !=(WorkflowContextIndex lhObj, WorkflowContextIndex rhObj)
        {
            return !(lhObj == rhObj);
        }

        /// <summary>
        /// XOR of the three values. Equal indexes share a hash, and different ones can collide:
        /// (1,2,3) and (0,0,0) both hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return Index1 ^ Index2 ^ Index3;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Requires an exact type match, so an instance of a derived type never equals a base
            // instance.
            return (obj.GetType() == typeof(WorkflowContextIndex) && this == (WorkflowContextIndex)obj);            
        }

        public override string ToString()
        {
            return string.Format("CONTEXT[{0}][{1}][{2}]", Index1, Index2, Index3);
        }
    }
}
