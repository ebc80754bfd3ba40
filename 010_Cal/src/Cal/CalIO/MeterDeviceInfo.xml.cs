/*
 * Describes the meter catalogue as classes bound to XmlSerializer: a MetersRoot holds Device
 * entries, and each MeterDeviceInfo nests setup limits, type flags, modes, calibrations, units and
 * low- and high-light exposure tables. Most values stay as raw attribute strings. Where a number
 * or flag is needed, a string-typed XML property parses the attribute text into a typed backing
 * field, and a matching typed property exposes that field. Numeric text is parsed with the
 * invariant culture, and a failed parse leaves the earlier value in place. MeterMode adds value
 * equality and copying, and MeterDeviceType turns its Sync number into a list of sync modes.
 */
using System;
namespace Cal.CalIO
{
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class MetersRoot {
        /// <summary>
        /// Root of the meter catalogue document. The root element takes the class name and has no
        /// namespace. Key, Name and Version are plain text attributes on it.
        /// </summary>
        private MeterDeviceInfo[] deviceField;

        private string keyField;

        private string nameField;

        private string versionField;

        /// <summary>
        /// Device entries are repeated Device elements placed directly under the root with no
        /// wrapper element, because this property uses XmlElement rather than XmlArray. A root with
        /// no Device elements leaves the array null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Device", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MeterDeviceInfo[] Device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class MeterDeviceInfo : CalAppPlatform.IMeterDeviceInfo
    {
        /// <summary>
        /// One meter definition. Child objects such as Setup, Type, Units, ExposuresLow,
        /// ExposuresHigh and NIST_FileInfo stay null when their element is absent. Identity fields
        /// such as Key, Manufacture, Model, SerialKey and Dll are text attributes.
        /// </summary>
        private MeterDeviceSetup setupField;

        private MeterDeviceType typeField;

        private MeterMode[] modesField;

        private MeterDeviceCalibration[] calibrationsField;

        private MeterDeviceUnits unitsField;

        private LowLightExposureModes exposuresLowField;

        private MeterDeviceExposuresHigh exposuresHighField;

        private string keyField;

        private string manufactureField;

        private string modelField;

        private int valueField;

        private string serialKeyField;

        private string dllField;

        private string deviceTypeField;
        /// <summary>
        /// Starts true, so a Device element without a UseStatusLights attribute still reads as
        /// true; only an explicit false value turns it off.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        bool _UseStatusLights = true;
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private string downloadableCalibrationTablesField;

        private string moreInfoField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MeterDeviceSetup Setup {
            get {
                return this.setupField;
            }
            set {
                this.setupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MeterDeviceType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <summary>
        /// Unlike Device, this list is wrapped, as in &lt;Modes&gt;&lt;Mode .../&gt;&lt;/Modes&gt;.
        /// An empty Modes element yields an empty array, while a missing one leaves the property
        /// null.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Mode", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public MeterMode[] Modes {
            get {
                return this.modesField;
            }
            set {
                this.modesField = value;
            }
        }
        
        /// <summary>
        /// Wrapped the same way as Modes, with each item written as a Calibration element inside a
        /// Calibrations element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Calibration", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public MeterDeviceCalibration[] Calibrations {
            get {
                return this.calibrationsField;
            }
            set {
                this.calibrationsField = value;
            }
        }
        
        /// <summary>
        /// A single Units element whose Unit children sit directly inside it; see MeterDeviceUnits
        /// for how each unit value is stored.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MeterDeviceUnits Units {
            get {
                return this.unitsField;
            }
            set {
                this.unitsField = value;
            }
        }

        /// <summary>
        /// Low-light exposure table. Its LLH, Default and LowTrigger attributes are parsed by
        /// LowLightExposureModes, not here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LowLightExposureModes ExposuresLow {
            get {
                return this.exposuresLowField;
            }
            set {
                this.exposuresLowField = value;
            }
        }
        
        /// <summary>
        /// High-light exposure table, which has only an Exposure list and a Default value.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MeterDeviceExposuresHigh ExposuresHigh {
            get {
                return this.exposuresHighField;
            }
            set {
                this.exposuresHighField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Manufacture {
            get {
                return this.manufactureField;
            }
            set {
                this.manufactureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Model {
            get {
                return this.modelField;
            }
            set {
                this.modelField = value;
            }
        }

        /// <summary>
        /// Bound to the XML attribute named Value, not MeterTypeID, so the file format depends on
        /// that attribute name and not on the property name. An absent attribute gives 0, and
        /// non-integer text makes deserialization fail.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Value")]
        public int MeterTypeID { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SerialKey {
            get {
                return this.serialKeyField;
            }
            set {
                this.serialKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dll {
            get {
                return this.dllField;
            }
            set {
                this.dllField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DeviceType
        {
            get
            {
                return this.deviceTypeField;
            }
            set
            {
                this.deviceTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DownloadableCalibrationTables
        {
            get
            {
                return this.downloadableCalibrationTablesField;
            }
            set
            {
                this.downloadableCalibrationTablesField = value;
            }
        }

        /// <summary>
        /// Optional child element that is null when the device has none, so it must be checked
        /// before reading SupportsNIST or SerialPatterns.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public NIST_Info NIST_FileInfo { get; set; }

        /// <summary>
        /// Serialized as an xs:boolean attribute, so "true", "false", "1" and "0" are accepted, and
        /// other text makes deserialization fail.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseStatusLights
        {
            get { return _UseStatusLights; }
            set { _UseStatusLights = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MoreInfo
        {
            get
            {
                return this.moreInfoField;
            }
            set
            {
                this.moreInfoField = value;
            }
        }
    }


    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class ExposureMode {
        
        /// <summary>
        /// One exposure entry, used in both the low and high exposure tables and also declared as a
        /// possible document root. Key and Value are held as doubles, but they reach XML through
        /// Key_String and Value_String, which bind to the Key and Value attributes.
        /// </summary>
        private double keyField;
        
        private string nameField;
        
        private double valueField;
        
        /// <summary>
        /// Parses with NumberStyles.Float and the invariant culture. For example, "0.5", " -2 " and
        /// "1e-3" parse, but "1,5" or "1,000" fail and leave keyField at its previous value, which
        /// is 0 on a fresh object. Null text also fails the parse and changes nothing.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("Key")]
        public string Key_String {
            get {
                return this.keyField.ToString();
            }
            set {
                double temp;
                if (double.TryParse(value,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out temp))
                {
                    this.keyField = temp;
                }
            }
        }

        /// <summary>
        /// Typed view of the same backing field, so setting Key changes what Key_String returns.
        /// </summary>
        public double Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <summary>
        /// Uses the same parsing rule as Key_String but writes valueField. For example, "33.3"
        /// stores 33.3, while "abc" leaves the old value.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("Value")]
        public string Value_String {
            get {
                return this.valueField.ToString();
            }
            set {
                double temp;
                if (double.TryParse(value,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out temp))
                {
                    this.valueField = temp;
                }
            }
        }

        /// <summary>
        /// Typed view of valueField, shared with Value_String.
        /// </summary>
        public double Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class MeterDeviceSetup {
        
        /// <summary>
        /// Setup limits kept exactly as their attribute text. Nothing in this class parses,
        /// compares or range-checks them, so Ymin and Ymax, Emin and Emax, the calibration levels
        /// and the Range values may be null, empty or non-numeric.
        /// </summary>
        private string yminField;
        
        private string ymaxField;
        
        private string maxCalibrationLevelField;
        
        private string reCalibrateField;
        
        private string eminField;
        
        private string emaxField;
        
        private string minCalibrationLevelField;
        
        private string diffuserCRTField;
        
        private string diffuserLCDField;
        
        private string maxDeviationField;
        
        private string minBlackField;
        
        private string maxBlackField;
        
        private string minBorderField;
        
        private string maxBorderField;
        
        private string splitTimeField;

        private string rangeBeginField;

        private string rangeEndField;

        private string rangeStepField;

        /// <summary>
        /// Free-text attribute stored as an auto-property, unlike the field-backed members that
        /// follow it.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Notes { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Ymin {
            get {
                return this.yminField;
            }
            set {
                this.yminField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Ymax {
            get {
                return this.ymaxField;
            }
            set {
                this.ymaxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxCalibrationLevel {
            get {
                return this.maxCalibrationLevelField;
            }
            set {
                this.maxCalibrationLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReCalibrate {
            get {
                return this.reCalibrateField;
            }
            set {
                this.reCalibrateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Emin {
            get {
                return this.eminField;
            }
            set {
                this.eminField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Emax {
            get {
                return this.emaxField;
            }
            set {
                this.emaxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MinCalibrationLevel {
            get {
                return this.minCalibrationLevelField;
            }
            set {
                this.minCalibrationLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DiffuserCRT {
            get {
                return this.diffuserCRTField;
            }
            set {
                this.diffuserCRTField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DiffuserLCD {
            get {
                return this.diffuserLCDField;
            }
            set {
                this.diffuserLCDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxDeviation {
            get {
                return this.maxDeviationField;
            }
            set {
                this.maxDeviationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MinBlack {
            get {
                return this.minBlackField;
            }
            set {
                this.minBlackField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxBlack {
            get {
                return this.maxBlackField;
            }
            set {
                this.maxBlackField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MinBorder {
            get {
                return this.minBorderField;
            }
            set {
                this.minBorderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxBorder {
            get {
                return this.maxBorderField;
            }
            set {
                this.maxBorderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SplitTime {
            get {
                return this.splitTimeField;
            }
            set {
                this.splitTimeField = value;
            }
        }

        /// <summary>
        /// RangeBegin, RangeEnd and RangeStep are three independent strings, and nothing here
        /// checks that begin, end and step agree with each other.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RangeBegin
        {
            get
            {
                return this.rangeBeginField;
            }
            set
            {
                this.rangeBeginField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RangeEnd
        {
            get
            {
                return this.rangeEndField;
            }
            set
            {
                this.rangeEndField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RangeStep
        {
            get
            {
                return this.rangeStepField;
            }
            set
            {
                this.rangeStepField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class MeterDeviceType {
        
        /// <summary>
        /// Meter capability attributes kept as text, plus the integer Sync that
        /// GetAvailableSyncModes turns into a list of sync modes.
        /// </summary>
        private string luminanceField;
        
        private string tristimulusField;
        
        private string spectrometerField;
        
        private string buttonField;
        
        private string pointerField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Luminance {
            get {
                return this.luminanceField;
            }
            set {
                this.luminanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Tristimulus {
            get {
                return this.tristimulusField;
            }
            set {
                this.tristimulusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Spectrometer {
            get {
                return this.spectrometerField;
            }
            set {
                this.spectrometerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Button {
            get {
                return this.buttonField;
            }
            set {
                this.buttonField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Pointer {
            get {
                return this.pointerField;
            }
            set {
                this.pointerField = value;
            }
        }

        /// <summary>
        /// Integer attribute. A type element with no Sync attribute gets 0, which
        /// GetAvailableSyncModes maps to an empty list.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public int Sync { get; set; }

        /// <summary>
        /// Builds a new array on each call from Sync. A value of 3 gives [none, NTSC, PAL], 2 gives
        /// [none, PAL] and 1 gives [none, NTSC]. A value of 0, or any other number such as 4 or -1,
        /// gives an empty array. Whenever the result is non-empty, none is its first entry.
        /// </summary>
        public CalAppPlatform.MeterSyncModes[] GetAvailableSyncModes()
        {
            switch (Sync)
            {
                case 3:
                    return new CalAppPlatform.MeterSyncModes[3] 
                        { CalAppPlatform.MeterSyncModes.none, 
                        CalAppPlatform.MeterSyncModes.NTSC, 
                        CalAppPlatform.MeterSyncModes.PAL };
                case 2:
                    return new CalAppPlatform.MeterSyncModes[2] 
                        { CalAppPlatform.MeterSyncModes.none, 
                        CalAppPlatform.MeterSyncModes.PAL };
                case 1:
                    return new CalAppPlatform.MeterSyncModes[2] 
                        { CalAppPlatform.MeterSyncModes.none, 
                        CalAppPlatform.MeterSyncModes.NTSC };
                case 0:
                default:
                    return new CalAppPlatform.MeterSyncModes[0] { };
            }
        }
    }
    
    public partial class MeterMode {
        
        /// <summary>
        /// One measuring mode of a meter. Equality compares values over Key, Name and Value. The
        /// Query flag is carried along and copied, but it takes no part in equality or hashing.
        /// </summary>
        private string keyField;
        
        private string nameField;
        
        private int valueField;
        
        /// <summary>
        /// Left out of XML directly; the Query attribute is read and written through QueryString
        /// instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Query;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }

        /// <summary>
        /// Uses bool.TryParse, which accepts only "true" or "false" in any letter case. Text such
        /// as "1", "yes" or an empty value fails and leaves Query unchanged. The value is written
        /// back as "True" or "False".
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("Query")]
        public string QueryString {
            get {
                return this.Query.ToString();
            }
            set {
                bool temp;
                if (bool.TryParse(value, out temp))
                {
                    this.Query = temp;
                }
            }
        }

        /// <summary>
        /// Casts to object so the null checks compare references instead of calling this operator
        /// again. Two nulls are equal, and a null is unequal to any non-null mode. Otherwise Key
        /// and Name are compared as case-sensitive ordinal strings, then Value. For example, modes
        /// ("K","N",1) with Query true and ("K","N",1) with Query false are equal.
        /// </summary>
        public static bool operator ==(MeterMode lhObj, MeterMode rhObj)
        {
            if (((object)rhObj == null) || ((object)lhObj == null))
            {
                return ((object)rhObj == (object)lhObj);
            }
            if (lhObj.Key != rhObj.Key)
                return false;
            if (lhObj.Name != rhObj.Name)
                return false;
            if (lhObj.Value != rhObj.Value)
                return false;
            return true;
        }

        /// <summary>
        /// Defined as the negation of ==, so the two operators always agree, including on nulls.
        /// </summary>
        public static bool operator !=(MeterMode lhObj, MeterMode rhObj)
        {
            return (!(lhObj == rhObj));
        }

        /// <summary>
        /// Requires the exact runtime type MeterMode, so an instance of a derived type is never
        /// equal here even when Key, Name and Value match; otherwise it defers to ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (obj.GetType() != typeof(MeterMode)) { return false; }
            return (this == (MeterMode)obj);
        }

        /// <summary>
        /// XORs the hashes of the same three members that == compares, so equal modes get equal
        /// hash codes. Query is left out, which matches ==.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode() ^ Name.GetHashCode() ^ Value.GetHashCode();
        }

        /// <summary>
        /// Returns a new MeterMode holding all four values, including Query. The copy compares
        /// equal to the original under ==.
        /// </summary>
        public MeterMode Copy()
        {
            return new MeterMode { Key = this.Key, Name = this.Name, Value = this.Value, Query = this.Query };
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class MeterDeviceCalibration {
        
        /// <summary>
        /// One calibration entry from a device's Calibrations list. Key, Image and Name are plain
        /// text attributes and are not checked here.
        /// </summary>
        private string keyField;
        
        private string imageField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Image {
            get {
                return this.imageField;
            }
            set {
                this.imageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class MeterDeviceUnits {
        
        /// <summary>
        /// Unit children sit directly inside the Units element because this property uses
        /// XmlElement and has no second wrapper, giving XML like &lt;Units Name=...&gt;&lt;Unit
        /// .../&gt;&lt;Unit .../&gt;&lt;/Units&gt;. With no Unit children, the array stays null.
        /// </summary>
        private MeterDeviceUnitsUnit[] unitField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute("Unit", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MeterDeviceUnitsUnit[] Unit {
            get {
                return this.unitField;
            }
            set {
                this.unitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class MeterDeviceUnitsUnit {
        
        /// <summary>
        /// One luma unit. Its Value attribute is an integer in XML but is held as a
        /// CalAppPlatform.MeterInternalLumaUnits value.
        /// </summary>
        private string keyField;
        
        private string nameField;
        
        private CalAppPlatform.MeterInternalLumaUnits valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <summary>
        /// Typed enum view, excluded from XML so that only ValueAsInt writes the Value attribute.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CalAppPlatform.MeterInternalLumaUnits Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }

        /// <summary>
        /// Converts by a plain cast in both directions, so the XML carries the enum's numeric
        /// value. Any integer is accepted, including one that names no MeterInternalLumaUnits
        /// member. An absent attribute gives the enum's zero value.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("Value")]
        public int ValueAsInt
        {
            get
            {
                return (int)this.valueField;
            }
            set
            {
                this.valueField = (CalAppPlatform.MeterInternalLumaUnits)value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class LowLightExposureModes {
        
        /// <summary>
        /// Low-light exposure table: repeated Exposure elements placed directly inside it, plus
        /// LLH, Default and LowTrigger attributes parsed from text into a bool and two doubles.
        /// </summary>
        private ExposureMode[] exposureField;
        
        private bool lLHField;
        
        private double defaultField;
        
        private double lowTriggerField;
        
        [System.Xml.Serialization.XmlElementAttribute("Exposure")]
        public ExposureMode[] Exposure {
            get {
                return this.exposureField;
            }
            set {
                this.exposureField = value;
            }
        }
        
        /// <summary>
        /// Only the exact text "1" sets LLH. Text such as "0", "true", "TRUE", an empty value or
        /// null all give false. Unlike the numeric setters, every assignment here overwrites the
        /// field. The value is written back as "1" or "0".
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("LLH")]
        public string LLH_String {
            get {
                return (lLHField == false) ? "0" : "1";
            }
            set {
                lLHField = value=="1";
            }
        }

        /// <summary>
        /// Typed view of lLHField, shared with LLH_String.
        /// </summary>
        public bool LLH {
            get {
                return this.lLHField;
            }
            set {
                this.lLHField = value;
            }
        }
        
        /// <summary>
        /// Parses into defaultField with NumberStyles.Float and the invariant culture, and
        /// unparseable text keeps the prior value, which is 0 on a fresh object. For example, "2.5"
        /// gives 2.5, while "2,5" leaves 0.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("Default")]
        public string Default_String {
            get {
                return this.defaultField.ToString();
            }
            set {
                double temp;
                if (double.TryParse(value,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out temp))
                {
                    this.defaultField = temp;
                }
            }
        }

        /// <summary>
        /// Typed view of defaultField, shared with Default_String.
        /// </summary>
        public double Default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
        
        /// <summary>
        /// Uses the same parsing rule as Default_String but writes lowTriggerField.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("LowTrigger")]
        public string LowTrigger_String {
            get {
                return this.lowTriggerField.ToString();
            }
            set {
                double temp;
                if (double.TryParse(value,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out temp))
                {
                    this.lowTriggerField = temp;
                }
            }
        }

        /// <summary>
        /// Typed view of lowTriggerField, shared with LowTrigger_String.
        /// </summary>
        public double LowTrigger {
            get {
                return this.lowTriggerField;
            }
            set {
                this.lowTriggerField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class MeterDeviceExposuresHigh {
        
        /// <summary>
        /// High-light exposure table with the same Exposure list and Default attribute as
        /// LowLightExposureModes, but without LLH or LowTrigger.
        /// </summary>
        private ExposureMode[] exposureField;
        
        private double defaultField;
        
        [System.Xml.Serialization.XmlElementAttribute("Exposure")]
        public ExposureMode[] Exposure {
            get {
                return this.exposureField;
            }
            set {
                this.exposureField = value;
            }
        }

        /// <summary>
        /// Uses the same invariant-culture parse as the low-light table, and an unparseable value
        /// leaves defaultField unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("Default")]
        public string Default_String {
            get {
                return this.defaultField.ToString();
            }
            set {
                double temp;
                if (double.TryParse(value,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out temp))
                {
                    this.defaultField = temp;
                }
            }
        }

        /// <summary>
        /// Typed view of defaultField, shared with Default_String.
        /// </summary>
        public double Default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
    }
}
