/*
 * Holds a meter's calibration settings and its list of correction profiles, builds them either
 * from a detected device or from saved XML, and writes them back out as XML. Each profile wraps a
 * 3x3 XYZ correction matrix (MeterProfile_XYZ), whose three rows (MeterProfile_XYZ_Row) raise
 * change events. Those events flow upward: a row raises PropertyChanged, the matrix raises
 * ProfileUpdated, the profile raises PropertyChanged, and the settings object raises its own
 * PropertyChanged through OnUpdate. The current profile and the meter's Mode are kept in step.
 * Choosing a non-passive profile adopts its mode, and changing to a mode that profile was not
 * built for falls back to a passive profile. Profiles can compute their matrices from reference
 * and target white, red, green and blue measurements, either as one four-colour matrix or as six
 * Bodner matrices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Reflection;

using CalAppPlatform;
using System.Linq.Expressions;


namespace Cal.CalIO
{
    public class MeterSettingsAndProfiles
    {
        //Meter info
        protected string meterSerial;
        protected string meterName;
        /// <summary>
        /// Starts at -1 and keeps that value when the device reports no units, so -1 means no unit
        /// was chosen.
        /// </summary>
        private int meterUnit = -1;
        //Software info
        protected string appName;
        protected string appVersion;
        //Low Light Handling
        private bool lowLightHandlerEnabled;
        private double lowExposure;
        private double highExposure;
        private double lowTrigger;

        /// <summary>
        /// The device constructor sets this to 5 when there is no saved setting, and the XML
        /// constructor restores the saved value.
        /// </summary>
        private int actionButton;
        //Measure Mode
        private MeterMode mode;
        /// <summary>
        /// Every profile added in this class has ProfilePropertyChanged attached, so an edit inside
        /// any profile raises this object's PropertyChanged.
        /// </summary>
        protected List<MeterProfile> profiles = new List<MeterProfile>();

        /// <summary>
        /// A plain EventHandler with no property name: every setting change and every profile
        /// change raises the same signal.
        /// </summary>
        public event EventHandler PropertyChanged;

        public bool _UseStatusLights = true;

        /// <summary>
        /// Usually set through CurrentProfile so that Mode stays in step. RemoveCurrentProfile and
        /// ResetProfile write this field directly, which skips that step.
        /// </summary>
        protected MeterProfile currentProfile;

        internal MeterSettingsAndProfiles(MeterInitObject meterInfo)
        {

            // Builds settings for a newly detected meter. The exposure and low-light defaults come
            // from the device description, and a single default profile is created.
            meterSerial = meterInfo.MeterSerial;
            meterName = meterInfo.MeterDeviceInfo.Model;

            appName = "CalMan";
            // The version recorded is the one of the assembly that contains Bootstrapper, and it
            // is written into the saved XML by GetXMLData.
            var assemblyName = Assembly.GetAssembly(typeof(Bootstrapper)).GetName();
            appVersion = assemblyName.Version.ToString();

            lowLightHandlerEnabled = meterInfo.MeterDeviceInfo.ExposuresLow.LLH;
            lowExposure = meterInfo.MeterDeviceInfo.ExposuresLow.Default;
            lowTrigger = meterInfo.MeterDeviceInfo.ExposuresLow.LowTrigger;

            highExposure = meterInfo.MeterDeviceInfo.ExposuresHigh.Default;

            actionButton = 5;

            // Each level is checked for null, so a device without units leaves meterUnit at -1
            // instead of throwing. Only the first listed unit is used.
            if (meterInfo.MeterDeviceInfo.Units != null)
                if (meterInfo.MeterDeviceInfo.Units.Unit != null)
                    if (meterInfo.MeterDeviceInfo.Units.Unit.Length > 0)
                        meterUnit = meterInfo.MeterDeviceInfo.Units.Unit[0].ValueAsInt;

            // Only the first listed mode is taken. With no modes, mode keeps its default value,
            // and the default profile is built with it.
            if (meterInfo.MeterDeviceInfo.Modes != null)
                if (meterInfo.MeterDeviceInfo.Modes.Length > 0)
                    mode = meterInfo.MeterDeviceInfo.Modes[0];

            // The list is empty at this point, so the default profile becomes profiles[0] and
            // therefore the current profile.
            CreateDefaultProfile();

            currentProfile = profiles[0];

        }

        private void CreateDefaultProfile()
        {
            // Not editable, identity matrix and FCCM technique, so the profile is passive. The
            // Mode setter and ResetProfile can always fall back to it, and RemoveCurrentProfile
            // will not remove it.
            MeterProfile p = new MeterProfile("None", false,mode);
            p.PropertyChanged += ProfilePropertyChanged;
            profiles.Add(p);

        }
            
        

        internal MeterSettingsAndProfiles(MeterProfile_XML_Root meterXmlInfo)
        {

            // Restores settings saved by GetXMLData. Exposure, unit, mode and status-light values
            // are copied directly, without raising PropertyChanged.
            meterSerial = meterXmlInfo.MeterSerial;
            meterName = meterXmlInfo.MeterName;

            appName = "CalMan";
            var assemblyName = Assembly.GetAssembly(typeof(Bootstrapper)).GetName();
            appVersion = assemblyName.Version.ToString();

            lowLightHandlerEnabled = meterXmlInfo.LowLightHandlerEnabled;
            lowExposure = meterXmlInfo.ExposuresLow;
            highExposure = meterXmlInfo.ExposuresHigh;
            lowTrigger = meterXmlInfo.LowTrigger;

            actionButton = meterXmlInfo.ActionButton;

           
            meterUnit = meterXmlInfo.MeterUnit;

            mode = meterXmlInfo.Mode;
            NIST_ISSUE = meterXmlInfo.NIST_ISSUE;
            _UseStatusLights = meterXmlInfo.UseStatusLights;

            if (meterXmlInfo.Profiles != null)
            {

                foreach (MeterProfile_XML_Profile profile in meterXmlInfo.Profiles)
                {
                    // Saved profiles whose Mode is null are dropped while loading.
                    if(profile.Mode != null)
                    {
                        MeterProfile p = new MeterProfile(profile);
                        profiles.Add(p);
                        p.PropertyChanged += ProfilePropertyChanged;
                    }
                    
                }

            }

            profiles.OrderBy(prof => prof.Name);

            // An empty saved list still ends up with a "None" profile, so profiles[0] below always
            // exists.
            if (profiles.Count == 0)
            {
                MeterProfile p = new MeterProfile("None", false,mode);
                p.PropertyChanged += ProfilePropertyChanged;
                profiles.Add(p);
            }

            // When no profile is passive, a passive "None" profile is put
            // first. The Mode setter and ResetProfile look for a passive profile.
            if (profiles.TrueForAll(MeterProfile => MeterProfile.IsPassive == false))
            {
                MeterProfile p = new MeterProfile("None", false, mode);
                p.PropertyChanged += ProfilePropertyChanged;
                profiles.Insert(0, p);

            }



            // GetXMLData saves the current profile's name as DefaultProfileName. When a profile
            // with that name is found, the first match becomes PreviousProfile; otherwise
            // profiles[0] is used. Example: a saved default of "Probe A" with two profiles of that
            // name picks the earlier one in list order.
            MeterProfile[] pr = profiles.Where(MeterProfile => MeterProfile.Name == meterXmlInfo.DefaultProfileName).ToArray();

            if (0 != pr.Length)
                PreviousProfile = pr[0];
            else
                PreviousProfile = profiles[0];

            // After loading, the current profile is always profiles[0], not the saved default. The
            // saved default is exposed only through PreviousProfile.
            currentProfile = profiles[0];
        }

        #region Accessors
        public string MeterSerial { get { return meterSerial; } }
        public string MeterName { get { return meterName; } }

        public bool LowLightHandlerEnabled
        {
            get { return lowLightHandlerEnabled; }
            // These simple setters raise PropertyChanged on every assignment, even when the value
            // is unchanged. NIST_ISSUE below raises it only when the value differs.
            set { lowLightHandlerEnabled = value; OnUpdate(); }
        }

        public double LowExposure
        {
            get { return lowExposure; }
            set { lowExposure = value; OnUpdate(); }
        }

        public double HighExposure
        {
            get { return highExposure; }
            set { highExposure = value; OnUpdate(); }
        }

        public double LowTrigger
        {
            get { return lowTrigger; }
            set { lowTrigger = value; OnUpdate(); }
        }

        public int ActionButton
        {
            get { return actionButton; }
            set { actionButton = value; OnUpdate(); }
        }

        public MeterMode Mode
        {
            get { return mode; }
            set
            {
                // When the new mode differs and the current profile is non-passive and was built
                // for another mode, the first passive profile becomes current. First throws if no
                // passive profile exists, which is why the constructors keep one in the list.
                if (mode != value)
                {
                    mode = value;

                    if(CurrentProfile.ModeUsed != value)
                        if (CurrentProfile.IsPassive == false)
                        {
                            CurrentProfile = profiles.First(MeterProfile => MeterProfile.IsPassive == true);

                        }
                }
                // Raised even when the mode is unchanged.
                OnUpdate();
            }
        }

        public int MeterUnit
        {
            get { return meterUnit; }
            set { meterUnit = value; OnUpdate(); }
        }

        public bool UseStatusLights
        {
            get { return _UseStatusLights; }
            set { _UseStatusLights = value; OnUpdate(); }
        }

        DateTime? _NIST_ISSUE = null;

        public DateTime? NIST_ISSUE
        {
            get { return _NIST_ISSUE; }
            set
            {
                // Nullable comparison: null to null counts as equal, so clearing an already-empty
                // date raises nothing.
                if (value != _NIST_ISSUE)
                { 
                    _NIST_ISSUE = value;
                    OnUpdate();
                }
            }
        }

        /// <summary>
        /// Returns a new array, so callers can read or sort it without changing the internal list.
        /// Adding and removing profiles must go through AddProfile and RemoveCurrentProfile.
        /// </summary>
        public MeterProfile[] Profiles { get { return profiles.ToArray(); } }

        #endregion

        public MeterProfile_XML_Root GetXMLData()
        {
            // DefaultProfileName records the current profile. The XML constructor reads it back
            // into PreviousProfile.
            MeterProfile_XML_Root prof = new MeterProfile_XML_Root() {

                MeterSerial = MeterSerial, MeterName = meterName, ActionButton = actionButton, AppName = appName, AppVersion = appVersion, 
                DefaultProfileName = CurrentProfile.Name, ExposuresHigh = highExposure, ExposuresLow = lowExposure, 
                LowLightHandlerEnabled = lowLightHandlerEnabled, LowTrigger = lowTrigger, Mode = mode, MeterUnit = meterUnit,
                UseStatusLights = UseStatusLights,Profiles = Profiles_XML_Obj(), NIST_ISSUE = NIST_ISSUE
            };

            return prof;
        }

        /// <summary>
        /// Set only by the XML constructor. It holds the profile that was current when the settings
        /// were last saved.
        /// </summary>
        public MeterProfile PreviousProfile { get; private set; }

        public MeterProfile CurrentProfile 
        { 
            get { return currentProfile; } 
            set
            {
                // Profiles not in the list are silently ignored. The field is assigned before
                // Mode, so when the Mode setter runs, CurrentProfile.ModeUsed already equals the
                // new mode and no fallback to a passive profile happens.
                if (profiles.Contains(value))
                {
                    currentProfile = value;
                    // Passive profiles leave Mode as it is, and only non-passive profiles pull the
                    // meter into their own mode.
                    if (value.IsPassive == false) Mode = value.ModeUsed;
                }
            }
        }

        public MeterProfile AddProfile(string ProfileName)
        {
            // User profiles are editable and start with the identity matrix under the current
            // mode. They are passive until a matrix is calculated into them.
            MeterProfile profile = new MeterProfile(ProfileName, true, mode);
            profile.PropertyChanged += ProfilePropertyChanged;
            profiles.Add(profile);
            OnUpdate();
            return profile;
        }

        public void RemoveCurrentProfile()
        {
            // Nothing happens for non-editable profiles, such as the built-in "None", or when it
            // is the only profile left.
            if ((currentProfile.Editable) && (profiles.Contains(currentProfile)))
            {
                if (profiles.Count > 1)
                {
                    // Detaching the handler stops the removed profile from raising this object's
                    // PropertyChanged if it is still referenced elsewhere.
                    currentProfile.PropertyChanged -= ProfilePropertyChanged;
                    profiles.Remove(currentProfile);
                    // The replacement is written to the field directly, so Mode is not changed to
                    // match it.
                    currentProfile = profiles[0];

                    OnUpdate();
                }
            }
        }

        public void ResetProfile()
        {
            // Works on the array copy from Profiles. It picks the first passive profile in list
            // order through the CurrentProfile setter, which leaves Mode unchanged because the
            // profile is passive.
            List<MeterProfile> passiveProfiles = this.Profiles.Where(profile => profile.IsPassive == true).ToList();
                
            if(passiveProfiles.Count() > 0)
            {
                this.CurrentProfile = (MeterProfile)passiveProfiles[0];
                return;
            }
            // Reached only when no passive profile exists; a new non-editable passive "None"
            // profile is appended.
            CreateDefaultProfile();
            currentProfile = profiles[0];
        }

        private void ProfilePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnUpdate();
        }

        void OnUpdate()
        {
            // Sends plain EventArgs with no property name, so listeners must re-read every setting
            // they care about.
            if (PropertyChanged != null) PropertyChanged(this, new EventArgs());
        }



        /// <summary>
        /// Serialises the profiles in list order, so the saved order equals the in-memory order.
        /// </summary>
        MeterProfile_XML_Profile[] Profiles_XML_Obj()
        {
            List<MeterProfile_XML_Profile> xmlprofiles = new List<MeterProfile_XML_Profile>();

            foreach (MeterProfile profile in profiles)
            {
                xmlprofiles.Add(profile.GetXML());
            }
            return xmlprofiles.ToArray();
        }
    }


    [Serializable]
    public class MeterProfile : System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// The order matters for CalibrationTechnique: FCCM is the first member, so it is also the
        /// default value of the backing field.
        /// </summary>
        public enum CalTechnique
        {
            FCCM,
            Bodner
        }

        /// <summary>
        /// Built once per instance, mapping each technique to its localised display name.
        /// </summary>
        public Dictionary<CalTechnique, String> AvailableCalibrationTechniques_D { get; } = new Dictionary<CalTechnique, string>() {
            { MeterProfile.CalTechnique.FCCM, Localizer.LOC("CalTechnique.FCCM")},
            { MeterProfile.CalTechnique.Bodner, Localizer.LOC("CalTechnique.Bodner") } };

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region private vars
        private string name;
        private MeterProfile_XYZ _XYZ = new MeterProfile_XYZ();
        /// <summary>
        /// Six matrices: indices 0-2 hold the Bodner correction matrices for the RG, GB and RB
        /// pairs, and 3-5 hold the matching inverted target matrices.
        /// </summary>
        private MeterProfile_XYZ[] _Bodner_3XYZ = new MeterProfile_XYZ[6];

        private bool editable = true;
        private DateTime date;

        private MeterMode _ModeUsed;

        #endregion

        /// <summary>
        /// The XML source must hold six Bodner entries, because indices 0 to 5 are read without
        /// checking.
        /// </summary>
        public MeterProfile(MeterProfile_XML_Profile xmlSource)
        {
            name = xmlSource.Name;
            date = xmlSource.Date;
            editable = xmlSource.Editable;
            _ModeUsed = xmlSource.Mode;
            _XYZ = new MeterProfile_XYZ(xmlSource.XYZ);
            // Only the main matrix is wired to ProfileMatrixUpdated. Changes inside the Bodner
            // matrices raise nothing at profile level unless CreateBodnerMatricesFromMeasures
            // announces them.
            _XYZ.ProfileUpdated += ProfileMatrixUpdated;

            _Bodner_3XYZ = new MeterProfile_XYZ[6];

            for(int i= 0; i<6; i++)
            {
                _Bodner_3XYZ[i] = new MeterProfile_XYZ(xmlSource.Bodner_3XYZ[i]);
            }

            this._CalibrationTechnique = xmlSource.CalibrationTechnique;
        }

        /// <summary>
        /// New profiles start with the identity matrix for the main matrix and for all six Bodner
        /// matrices, so they begin passive.
        /// </summary>
        public MeterProfile(string ProfileName, bool Editable, MeterMode currentMode)
        {
            name = ProfileName;
            _ModeUsed = currentMode;
            date = DateTime.Now;
            editable = Editable;

            _XYZ = new MeterProfile_XYZ();
            _XYZ.X.X = 1;
            _XYZ.Y.Y = 1;
            _XYZ.Z.Z = 1;
            _XYZ.ProfileUpdated += ProfileMatrixUpdated;

            _Bodner_3XYZ = new MeterProfile_XYZ[6];

            for (int i = 0; i < 6; i++)
            {
                _Bodner_3XYZ[i] = new MeterProfile_XYZ();
                _Bodner_3XYZ[i].X.X = 1;
                _Bodner_3XYZ[i].Y.Y = 1;
                _Bodner_3XYZ[i].Z.Z = 1;
            }

            // The backing field already defaults to FCCM, so this assignment raises no
            // PropertyChanged.
            CalibrationTechnique = CalTechnique.FCCM;
        }



        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public bool Editable { get { return editable; } }

        public MeterMode ModeUsed
        {
            get
            {
                return _ModeUsed;
            }
            set
            {
                // The notification is raised whenever the value differs, but the value is stored
                // only while the profile is passive and the new mode is non-null. Non-passive
                // profiles keep the mode their matrix was calculated for.
                if (_ModeUsed != value)
                {
                    if (IsPassive == true && value != null)
                    {
                        _ModeUsed = value;
                    }
                    OnPropertyChanged("ModeUsed");
                }
            }
        }

        public MeterProfile_XYZ Matrix { get { return _XYZ; } }

        public MeterProfile_XYZ[] Bodner_Matrices { get { return _Bodner_3XYZ; } }

        CalTechnique _CalibrationTechnique;

        public MeterProfile.CalTechnique CalibrationTechnique { get { return _CalibrationTechnique; } 
            set { if(_CalibrationTechnique != value) { _CalibrationTechnique = value; OnPropertyChanged("CalibrationTechnique"); } } 
        }

        public bool IsPassive
        {
            get
            {
                // Any Bodner profile counts as non-passive regardless of its matrices. Otherwise
                // each row must be a unit row. Example: the identity matrix is passive, but a row
                // of (0.98, 0.01, 0) is not.
                if (this.CalibrationTechnique == CalTechnique.Bodner) return false;

                return this.Matrix.X.IsPassive && this.Matrix.Y.IsPassive && this.Matrix.Z.IsPassive;
            }
        }

        public bool SetModeUsed(MeterMode newMode)
        {
            return SetModeUsed(newMode, false);

        }

        /// <summary>
        /// Returns whether the mode could be applied; that is possible only for passive profiles.
        /// With alwaysDoPropertyChanged set, ModeUsed is announced again even when nothing changed,
        /// so listeners re-read it.
        /// </summary>
        public bool SetModeUsed(MeterMode newMode,bool  alwaysDoPropertyChanged)
        {
            if (newMode == null) return false;

            bool modeSet = false;

            if (IsPassive == true)
            {
                ModeUsed = newMode;
                modeSet = true;
            }
            else
                modeSet = false;

            if (alwaysDoPropertyChanged == true) OnPropertyChanged("ModeUsed");

            return modeSet;
        }

        #region Calculate Matrix


        public override string ToString()
        {
            return Name;
        }

        public void CreateMatrixFromMeasures(CalData referenceMeasures, CalData targetMeasures, MeterMode modeUsed)
        {
            // Only editable profiles are recalculated; the built-in "None" profile keeps its
            // identity matrix.
            if (Editable == false) return;

            IXYZ[] refWRGB = Get_WRGB_XYZ_Values(referenceMeasures.GamutData);
            IXYZ[] tarWRGB = Get_WRGB_XYZ_Values(targetMeasures.GamutData);

            // Index order is white, red, green, blue, as produced by Get_WRGB_XYZ_Values.
            MeterProfile_XYZ xyz = FourColorMatrix.CalculateMatrix(refWRGB[0], refWRGB[1], refWRGB[2], refWRGB[3], tarWRGB[0], tarWRGB[1], tarWRGB[2], tarWRGB[3]);

            // Pausing suppresses ProfileUpdated for the twelve separate cell writes. Unpausing
            // raises a single ProfileUpdated afterwards.
            Matrix.PausePropertyNotify = true;
            Matrix.X.I = xyz.X.I;
            Matrix.X.X = xyz.X.X;
            Matrix.X.Y = xyz.X.Y;
            Matrix.X.Z = xyz.X.Z;

            Matrix.Y.I = xyz.Y.I;
            Matrix.Y.X = xyz.Y.X;
            Matrix.Y.Y = xyz.Y.Y;
            Matrix.Y.Z = xyz.Y.Z;
            
            Matrix.Z.I = xyz.Z.I;
            Matrix.Z.X = xyz.Z.X;
            Matrix.Z.Y = xyz.Z.Y;
            Matrix.Z.Z = xyz.Z.Z;

            Matrix.PausePropertyNotify = false;
            // The field is written directly because the ModeUsed setter stores nothing once the
            // profile is no longer passive, and a calculated matrix normally makes it non-passive.
            if (modeUsed != null && _ModeUsed != modeUsed) { _ModeUsed = modeUsed; OnPropertyChanged("ModeUsed"); }

            OnPropertyChanged("Matrix");
            OnPropertyChanged("IsPassive");

        }

        private MathNet.Numerics.LinearAlgebra.Vector<Double> IXYZ_Matrix(IXYZ data)
        {
            // Used to convert a given IXYZ to a vector for use in creating a CSC matrix.
             
            return MathNet.Numerics.LinearAlgebra.Double.DenseVector.OfArray(new double[] { data.X, data.Y, data.Z });
        }

        private MeterProfile_XYZ ArrayIXYZ_Matrix(MathNet.Numerics.LinearAlgebra.Matrix<Double> m)
        {
            MeterProfile_XYZ h = new MeterProfile_XYZ();
            var ls = m.ToArray();
            h.PausePropertyNotify = true;
            h.X.X = ls[0, 0]; h.X.Y = ls[0, 1]; h.X.Z = ls[0, 2]; h.X.I = 0;
            h.Y.X = ls[1, 0]; h.Y.Y = ls[1, 1]; h.Y.Z = ls[1, 2]; h.Y.I = 0;
            h.Z.X = ls[2, 0]; h.Z.Y = ls[2, 1]; h.Z.Z = ls[2, 2]; h.Z.I = 0;
            h.PausePropertyNotify = false;
            return h;
        }


        /// <summary>
        /// Expects data in white, red, green, blue order. Each option stacks the two named
        /// primaries as rows, followed by white: "RG" gives rows R, G, W. Any other string returns
        /// null.
        /// </summary>
        private MathNet.Numerics.LinearAlgebra.Matrix<double> CreateMatrix_2Pri_White_FromXYZ(string twoprimaries, IXYZ[] data)
        {
            // twoprimaries string indicates whether the input IXYZ data is made up of White and Red, White and Green, or White and Blue
            MathNet.Numerics.LinearAlgebra.Matrix<double> new_mat = null;

            if (twoprimaries.ToUpper() == "RG")
            {
                new_mat = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.OfRowVectors(new[]
                {
                            IXYZ_Matrix(data[1]),
                            IXYZ_Matrix(data[2]),
                            IXYZ_Matrix(data[0]),
                        });
            }
            else if (twoprimaries.ToUpper() == "GB")
            {
                new_mat = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.OfRowVectors(new[]
                {
                            IXYZ_Matrix(data[2]),
                            IXYZ_Matrix(data[3]),
                            IXYZ_Matrix(data[0]),
                        });
            }
            else if (twoprimaries.ToUpper() == "RB")
            {
                new_mat = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.OfRowVectors(new[]
                {
                            IXYZ_Matrix(data[1]),
                            IXYZ_Matrix(data[3]),
                            IXYZ_Matrix(data[0]),
                        });
            }
            return new_mat;
        }

        /// <summary>
        /// For each primary pair, the result is inverse(target matrix) times reference matrix, with
        /// both built from the same pair plus white. The products fill slots 0-2 in the order RG,
        /// GB, RB, and the target inverses fill slots 3-5.
        /// </summary>
        public void CreateBodnerMatricesFromMeasures(CalData referenceMeasures, CalData targetMeasures)
        {
            if (Editable == false)
                return;
            IXYZ[] refWRGB = Get_WRGB_XYZ_Values(referenceMeasures.GamutData);
            IXYZ[] tarWRGB = Get_WRGB_XYZ_Values(targetMeasures.GamutData);

            MathNet.Numerics.LinearAlgebra.Matrix<double> tcsRG = CreateMatrix_2Pri_White_FromXYZ("RG", tarWRGB);
            MathNet.Numerics.LinearAlgebra.Matrix<double> dcsRG = CreateMatrix_2Pri_White_FromXYZ("RG", refWRGB);
            MathNet.Numerics.LinearAlgebra.Matrix<double> tcsRG_inv = tcsRG.Inverse();
            MathNet.Numerics.LinearAlgebra.Matrix<double> csc_new_mat = (tcsRG_inv * dcsRG);

            // The array slots are replaced with new objects, so any handler attached to the old
            // entries no longer sees changes.
            Bodner_Matrices[0] = ArrayIXYZ_Matrix(csc_new_mat);
            Bodner_Matrices[3] = ArrayIXYZ_Matrix(tcsRG_inv);

            MathNet.Numerics.LinearAlgebra.Matrix<double> tcsGB = CreateMatrix_2Pri_White_FromXYZ("GB", tarWRGB);
            dcsRG = CreateMatrix_2Pri_White_FromXYZ("GB", refWRGB);
            tcsRG_inv = tcsGB.Inverse();
            csc_new_mat = (tcsRG_inv * dcsRG);

            Bodner_Matrices[1] = ArrayIXYZ_Matrix(csc_new_mat);
            Bodner_Matrices[4] = ArrayIXYZ_Matrix(tcsRG_inv);

            MathNet.Numerics.LinearAlgebra.Matrix<double> tcsRB = CreateMatrix_2Pri_White_FromXYZ("RB", tarWRGB);
            dcsRG = CreateMatrix_2Pri_White_FromXYZ("RB", refWRGB);
            tcsRG_inv = tcsRB.Inverse();
            csc_new_mat = (tcsRG_inv * dcsRG);

            Bodner_Matrices[2] = ArrayIXYZ_Matrix(csc_new_mat);
            Bodner_Matrices[5] = ArrayIXYZ_Matrix(tcsRG_inv);
            // Needed because the Bodner matrices are not wired to ProfileMatrixUpdated.
            OnPropertyChanged("Bodner_Matrices");
        }

        /// <summary>
        /// Reads positions 0 to 3 of the gamut data as white, red, green and blue. Each reading
        /// calls SetPosition on the data set that was passed in, so its current position changes. A
        /// measure that is not a MeasureDataPoint fails the cast.
        /// </summary>
        private IXYZ[] Get_WRGB_XYZ_Values(GamutDataSet data)
        {


            IXYZ[] WRGBValues = new IXYZ[4];

            for (int n = 0; n < 4; n++)
            {
                data.SetPosition(n);
                MeasureDataPoint measure = (MeasureDataPoint)data.GetCurrentSingleMeasure();

                WRGBValues[n] = measure.XYZ;
            }

            return WRGBValues;
        }

        #endregion

        /// <summary>
        /// Saves the technique along with both sets of matrices, so a Bodner profile reloads as
        /// non-passive.
        /// </summary>
        public MeterProfile_XML_Profile GetXML()
        {
            MeterProfile_XML_Profile prof = new MeterProfile_XML_Profile();

            prof.Name = name;
            prof.Date = date;
            prof.Editable = editable;
            prof.Mode = ModeUsed;
            prof.XYZ = _XYZ.GetXML();

            for(int i = 0; i < 6; i++)
            {
                prof.Bodner_3XYZ[i] = _Bodner_3XYZ[i].GetXML();
            }

            prof.CalibrationTechnique = this.CalibrationTechnique;

            return prof;
        }

        /// <summary>
        /// Attached to the main matrix's ProfileUpdated. It reports Matrix and IsPassive together,
        /// because any cell change can change passivity.
        /// </summary>
        public void ProfileMatrixUpdated(object sender, EventArgs e)
        {
            OnPropertyChanged("Matrix");
            OnPropertyChanged("IsPassive");
        }

        public void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(PropertyName));
            }
        }
    }

    public class MeterProfile_XYZ
    {
        #region private variables
        private bool _PausePropertyNotify = false;
        private MeterProfile_XYZ_Row[] rows;

        public double USER_IR1 { get; private set; }
        public double USER_IR2 { get; private set; }

        #endregion

        #region Test Pattern Matrices
        public double[] To3x3Array()
        {
            return new double[]{ Rows[0].X, Rows[0].Y, Rows[0].Z,
                                    Rows[1].X, Rows[1].Y, Rows[1].Z,
                                    Rows[2].X, Rows[2].Y, Rows[2].Z };
        }



        #endregion


        public event EventHandler ProfileUpdated;

        /// <summary>
        /// Field initialisers run before this body, so _X, _Y and _Z already exist when rows is
        /// filled.
        /// </summary>
        public MeterProfile_XYZ()
        {
            rows = new MeterProfile_XYZ_Row[3];
            rows[0] = _X;
            rows[1] = _Y;
            rows[2] = _Z;

            _X.PropertyChanged += RowChanged;
            _Y.PropertyChanged += RowChanged;
            _Z.PropertyChanged += RowChanged;
        }

        /// <summary>
        /// Builds new rows from XML, replacing the rows created by the field initialisers. rows is
        /// filled after the replacement so that both refer to the same objects.
        /// </summary>
        public MeterProfile_XYZ(MeterProfile_XML_XYZ xmlSource)
        {
            _X = new MeterProfile_XYZ_Row(xmlSource.X);
            _Y = new MeterProfile_XYZ_Row(xmlSource.Y);
            _Z = new MeterProfile_XYZ_Row(xmlSource.Z);
            _X.PropertyChanged += RowChanged;
            _Y.PropertyChanged += RowChanged;
            _Z.PropertyChanged += RowChanged;
            rows = new MeterProfile_XYZ_Row[] { _X, _Y, _Z };
        }

        public MeterProfile_XML_XYZ GetXML()
        {
            return new MeterProfile_XML_XYZ { X = _X.GetXML("X"), Y = _Y.GetXML("Y"), Z = _Z.GetXML("Z") };
        }

        private MeterProfile_XYZ_Row _X = new MeterProfile_XYZ_Row("X");
        private MeterProfile_XYZ_Row _Y = new MeterProfile_XYZ_Row("Y");
        private MeterProfile_XYZ_Row _Z = new MeterProfile_XYZ_Row("Z");

        /// <summary>
        /// Resets to the identity matrix and raises one ProfileUpdated at the end, not one per
        /// cell.
        /// </summary>
        public void Initialize()
        {
            PausePropertyNotify = true;

            X.SetToZero();
            Y.SetToZero();
            Z.SetToZero();

            X.X = 1;
            Y.Y = 1;
            Z.Z = 1;

            PausePropertyNotify = false;
        }

        /// <summary>
        /// Returns the matrix multiplied by the input vector. Example: if the X row is (1.02,
        /// -0.01, 0) and the input is (50, 100, 60), the corrected X is 51 - 1 + 0 = 50.
        /// </summary>
        public XYZ ApplyCorrection(XYZ value)
        {
            double[] correctedValues = ApplyCorrection(new double[] { value.X, value.Y, value.Z });

            return new XYZ(correctedValues[0], correctedValues[1], correctedValues[2]);
        }

        public XnYnZn ApplyCorrection(XnYnZn value)
        {
            double[] correctedValues = ApplyCorrection(new double[] { value.Xn, value.Yn, value.Zn });

            return new XnYnZn(correctedValues[0], correctedValues[1], correctedValues[2]);
        }

        private double[] ApplyCorrection(double[] values)
        {
            return new double[] {
                this.X.X * values[0] + this.X.Y * values[1] + this.X.Z * values[2],
                this.Y.X * values[0] + this.Y.Y * values[1] + this.Y.Z * values[2],
                this.Z.X * values[0] + this.Z.Y * values[1] + this.Z.Z * values[2]};
        }


        public MeterProfile_XYZ_Row[] Rows { get { return rows; } }

        public MeterProfile_XYZ_Row X { get { return _X; } }
        public MeterProfile_XYZ_Row Y { get { return _Y; } }
        public MeterProfile_XYZ_Row Z { get { return _Z; } }

        /// <summary>
        /// Set to true to stop the ProfileUpdated event firing every time a child row value changes
        /// </summary>
        public bool PausePropertyNotify
        {
            get { return _PausePropertyNotify; }
            set
            {
                // Only a real change does anything. Switching from true to false raises one
                // ProfileUpdated to cover all edits made while paused.
                if (_PausePropertyNotify != value)
                {
                    _PausePropertyNotify = value;

                    if (_PausePropertyNotify == false)
                        OnProfileUpdated();
                }
            }
        }

        void RowChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnProfileUpdated();
        }

        /// <summary>
        /// While paused, row changes are dropped rather than queued; the single event raised on
        /// unpausing stands for all of them.
        /// </summary>
        void OnProfileUpdated()
        {
            if (_PausePropertyNotify == false)
                if (ProfileUpdated != null) ProfileUpdated(this, new EventArgs());
        }

        public override string ToString()
        {
            return "[" + X.ToString() + ", " + Y.ToString() + ", " + Z.ToString() + "]";
        }
    }

    /// <summary>
    /// One row of a correction matrix. Each setter raises PropertyChanged only when its value
    /// actually changes.
    /// </summary>
    public class MeterProfile_XYZ_Row : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private string name = "";

        private double _I;
        private double _X;
        private double _Y;
        private double _Z;

        #region Accessors
        public string Name { get { return name; } }

        public double I { get { return _I; } set { if (_I != value) { _I = value; OnPropertyChanged("I"); } } }
        public double X { get { return _X; } set { if (_X != value) { _X = value; OnPropertyChanged("X"); } } }
        public double Y { get { return _Y; } set { if (_Y != value) { _Y = value; OnPropertyChanged("Y"); } } }
        public double Z { get { return _Z; } set { if (_Z != value) { _Z = value; OnPropertyChanged("Z"); } } }
        #endregion


        public MeterProfile_XYZ_Row(string Name)
        {
            name = Name;
        }

        /// <summary>
        /// Copies values straight into the fields, so loading raises no change events.
        /// </summary>
        public MeterProfile_XYZ_Row(MeterProfile_XML_XYZ_Row xmlSource)
        {
            name = xmlSource.DataFeild;
            _I = xmlSource.I;
            _X = xmlSource.X;
            _Y = xmlSource.Y;
            _Z = xmlSource.Z;
        }

        /// <summary>
        /// No name is set here, so the row keeps the empty default name.
        /// </summary>
        public MeterProfile_XYZ_Row(IXYZ xyz)
        {
            _I = 0;
            _X = xyz.X;
            _Y = xyz.Y;
            _Z = xyz.Z;
        }

        /// <summary>
        /// The saved name comes from the argument, not the stored name.
        /// </summary>
        public MeterProfile_XML_XYZ_Row GetXML(string RowName)
        {
            return new MeterProfile_XML_XYZ_Row(RowName)
            {
                I = I,
                X = X,
                Y = Y,
                Z = Z
            };
        }

        public Double[] ToArray()
        {
            return new double[] { I, X, Y, Z };
        }


        public bool IsPassive
        {
            get
            {
                return (I == 0
                   && (((X == 1) && (Y == 0) && (Z == 0)
                      || ((X == 0) && (Y == 1) && (Z == 0)
                      || ((X == 0) && (Y == 0) && (Z == 1))))));
            }
        }

        /// <summary>
        /// Each setter skips unchanged values, so only non-zero components raise PropertyChanged
        /// here.
        /// </summary>
        internal void SetToZero()
        {
            I = 0;
            X = 0;
            Y = 0;
            Z = 0;
        }

        void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(PropertyName));
        }

        /// <summary>
        /// Prints at least one and at most four decimals: 1 becomes "1.0" and 0.123456 becomes
        /// "0.1235".
        /// </summary>
        public override string ToString()
        {
            return X.ToString("0.0###") + ", " + Y.ToString("0.0###") + ", " + Z.ToString("0.0###");
        }
    }
}
