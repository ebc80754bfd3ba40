using System;
using System.Xml.Serialization;

namespace Valmenex.LorneBex {
    /// <summary>
    /// A Key/Value string pair stored as attributes, compared by value.
    /// </summary>
    public class XmlKeyValueNode {
        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public XmlKeyValueNode() { }

        public XmlKeyValueNode(string key, string value) {

            Key = key;
            Value = value;

        }

        private string _Value;
        /// <summary>
        /// The configuration name : IE EVCRW, WHITE, IO, WbContrast, WbColor etc
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }

        /// <summary>
        /// The Value it returns/takes
        /// </summary>
        [XmlAttribute]
        public string Value {
            get {
                return _Value;
            }
            set {
                _Value = value;
            }
        }

        /// <summary>
        /// Equal when both Key and Value match; both null or the same instance counts as equal.
        /// </summary>
        public static bool operator ==(XmlKeyValueNode lhObj, XmlKeyValueNode rhObj) {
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

        public static bool operator !=(XmlKeyValueNode lhObj, XmlKeyValueNode rhObj) {
            return !(lhObj == rhObj);
        }

        public override int GetHashCode() {
            // Null parts hash as 0 so that nulls match the equality test.
            int hashS = Key == null ? 0 : Key.GetHashCode();
            int hashV = Value == null ? 0 : Value.GetHashCode();
            return hashS ^ hashV;
        }

        public override bool Equals(object obj) {
            XmlKeyValueNode objAsSetting = obj as XmlKeyValueNode;
            // Null, or anything that is not an XmlKeyValueNode, is never equal.
            if (objAsSetting == (XmlKeyValueNode)null)
                return false;


            return objAsSetting == this;
        }
        public override string ToString() {
            // For example Key "IO" with Value "1" gives "'IO' = '1'".
            return String.Format("'{0}' = '{1}'", Key, Value);
        }
    }
}
