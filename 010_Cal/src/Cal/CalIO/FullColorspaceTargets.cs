/*
 * Holds colorspace targets, a gamut plus optional minimum and maximum Y, with change notification
 * for binding, and converts them to and from the serializable FullColorspaceTargets_XML. The
 * constructor reads an XML object, falling back to that class's defaults when given null, and
 * GetSaveData builds a new XML object from the current values.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;

namespace Cal.CalIO
{
    public class FullColorspaceTargets : INotifyPropertyChanged
    {
        private CalGamut _Gamut;
        public CalGamut Gamut 
        { 
            get { return _Gamut; }
            // Raises PropertyChanged only on a real change; for the nullable Y bounds, null
            // compared with null counts as equal, so reassigning null raises nothing.
            set { if (value != _Gamut) { _Gamut = value; OnPropertyChanged("Gamut"); } }
        }

        private double? _MaxY;
        public double? MaxY
        {
            get { return _MaxY; }
            set { if (value != _MaxY) { _MaxY = value; OnPropertyChanged("MaxY"); } }
        }
        private double? _MinY = 0;
        public double? MinY
        {
            get { return _MinY; }
            set { if (value != _MinY) { _MinY = value; OnPropertyChanged("MinY"); } }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler that unsubscribes between the null check
            // and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
            
        public FullColorspaceTargets(FullColorspaceTargets_XML targets)
        {
            if (targets == null)
            {
                targets = new FullColorspaceTargets_XML();
            }
            // A non-null argument must carry a Gamut, since it is dereferenced here; a top-level
            // GammaFormula is moved into the gamut only when the gamut has none of its own.
            if(targets.Gamut.GammaFormula == null && targets.GammaFormula != null)
            {
                targets.Gamut.GammaFormula = targets.GammaFormula;
            }
            // Without coordinates Gamut stays null, and GetSaveData then saves no gamut.
            if(targets.Gamut.Coord != null)
            {
                Gamut = new CalGamut(targets.Gamut);
            }
            MaxY = targets.MaxY;
            MinY = targets.MinY;
        }

        public FullColorspaceTargets_XML GetSaveData()
        {
            // GammaFormula is always written as null, so after a save and reload any formula
            // survives only inside the gamut data.
            return (
                new FullColorspaceTargets_XML()
                {
                    Gamut = Gamut != null ? Gamut.GetXMLData() : null,
                    GammaFormula = null,
                    MinY = MinY,
                    MaxY = MaxY
                }
            );
        }
    }

    /// <summary>
    /// TestPlan for Full Colorspace Pattern Sequences.
    /// These are building blocks for full colorspace pattern sequences.
    /// </summary>
    [XmlRoot("CalMAN_Targets")]
    public class FullColorspaceTargets_XML
    {
        [XmlElement()]
        public XML_CalGamut Gamut { get; set; }
        [XmlElement()]
        public double? MaxY { get;  set; }
        [XmlElement()]
        public double? MinY { get;  set; }
        [XmlElement()]
        public XML_GammaFormula GammaFormula { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before reading elements, so elements missing from a
        /// file keep these defaults: a D65 gamut with Edit and Temp set to "True", a power-function
        /// gamma with exponent 2.2, MinY 0 and MaxY null.
        /// </summary>
        public FullColorspaceTargets_XML()
        {
            Gamut = CalGamut.GetD65().GetXMLData();
            Gamut.Edit = "True";
            Gamut.Temp = "True";

            GammaFormula = new XML_GammaFormula()
            {
                GammaFormulaName = GammaFormulas.PowerFunction.ToString(),
            };

            GammaFormula.GammaFormulaData.Add(new XML_GammaFormula_Data(XML_GammaFormula_Data.ExponentKey, "2.2"));
            MinY = 0;
            MaxY = null;
        }
    }


}
