using System;
using System.Xml.Serialization;

namespace Valmenex.LorneBex {
    public class SourceSize {
        /// <summary>
        /// The Source type Key
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }

        /// <summary>
        /// The distance value associated with the source
        /// </summary>
        [XmlAttribute]
        public int Value { get; set; }
        
        /// <summary>
        /// Value equality on Key and Value; both null, or the same instance, count as equal.
        /// </summary>
        public static bool operator == (SourceSize lhObj, SourceSize rhObj) {
            //If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(lhObj, rhObj)) {
                return true;
            }

            //If one is null, but not both, return false.
            if (((object)lhObj == null) || ((object)rhObj == null)) {
                return false;
            }
            return lhObj.Key == rhObj.Key && lhObj.Value == rhObj.Value;
        }

        public static bool operator !=(SourceSize lhObj, SourceSize rhObj) {
            return !(lhObj == rhObj);
        }

        /// <summary>
        /// Non-SourceSize objects become null and so compare unequal to this instance.
        /// </summary>
        public override bool Equals(object obj) {
            SourceSize rhObj = obj as SourceSize;
            return this == rhObj;
        }

        public override int GetHashCode() {
            // A null Key hashes as 0, so equal Key/Value pairs always give the same hash as Equals
            // requires.
            int hashKey = Key == null ? 0 : Key.GetHashCode();
            return hashKey ^ Value.GetHashCode();
        }

        public override string ToString() {
            // For example Key "A" with Value 5 gives "A-5".
            return Key + "-" + Value;
        }
    }
}
