/*
 * Adds IR and Rad channels to an XYZ value, raises change notifications for them, and compares all
 * five channels exactly against any IXYZIRRad.
 */
namespace Cal.CalIO {
    public class XYZ_IR_Rad : XYZ_xy, IXYZIRRad, System.IEquatable<IXYZIRRad> {
        private double _Rad;
        private double _IR;

        /// <summary>
        /// Assigns the backing fields directly, so construction raises no change notification.
        /// </summary>
        public XYZ_IR_Rad(double X, double Y, double Z, double IR, double Rad) : base(X, Y, Z) {
            _IR = IR;
            _Rad = Rad;
        }

        public double Rad {
            get { return _Rad; }
            set {
                // Notifies only on a real change; assigning the current value is silent.
                if (value != _Rad) {
                    _Rad = value;
                    OnPropertyChanged("Rad");
                }
            }
        }
        public double IR {
            get { return _IR; }
            set { 
                if(value != _IR) {
                    _IR = value;
                    OnPropertyChanged("IR");
                }
            }
        }

        public bool Equals(IXYZIRRad other) {
            return other != null && other.X == X && other.Y == Y && other.Z == Z && other.IR == IR && other.Rad == Rad;
        }
    }

}
