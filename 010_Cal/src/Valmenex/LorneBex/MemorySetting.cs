/*
 * Maps a Memory element to a setting: the Key and Value attributes become Name and MemoryID. Two
 * settings count as equal when both fields match. The == operator holds that comparison, !=
 * negates it, and Equals and GetHashCode reuse the same two fields, so equal settings hash alike
 * in dictionaries and sets.
 */
using System;
using System.Xml.Serialization;

namespace Valmenex.LorneBex {
    public class MemorySetting {

        [XmlAttribute("Key")]
        public string Name { get; set; }

        [XmlAttribute("Value")]
        public Int32 MemoryID { get; set; }

        public static bool operator ==(MemorySetting lhObj, MemorySetting rhObj) {
            //If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(lhObj, rhObj)) {
                return true;
            }

            //If one is null, but not both, return false.
            if (((object)lhObj == null) || ((object)rhObj == null)) {
                return false;
            }

            if (lhObj.Name == rhObj.Name && lhObj.MemoryID == rhObj.MemoryID) { return true; }
            return false;
        }

        public static bool operator !=(MemorySetting lhObj, MemorySetting rhObj) {
            return !(lhObj == rhObj);
        }

        public override int GetHashCode() {
            // Example: MemoryID 2 with a null Name hashes to the hash of 2 alone, the same as any
            // other null-named setting with that ID.
            int hash = MemoryID.GetHashCode();
            if (Name != null) {
                hash ^= Name.GetHashCode();
            }
            return hash;
        }

        public override bool Equals(object obj) {
            // An argument that is not a MemorySetting becomes null through as, so the operator
            // returns false for it.
            return (this == obj as MemorySetting);
        }
    }
}
