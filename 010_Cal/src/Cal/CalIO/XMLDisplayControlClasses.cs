using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// This class is used to represent a dynamic display control across all display control types.
    /// </summary>
    public abstract class DynamicControl : INotifyPropertyChanged
    {

        #region NonPublicDefns
        /// <summary>
        /// This read-only field holds a reference to the DisplayControl_XML instance (from OSService) that this object was constructed from.
        /// </summary>
        protected readonly DisplayControl_XML _ControlInfo;

        /// <summary>
        /// Holds the value last sent to the display and not yet reported back through SetValue. NaN
        /// means nothing is pending, and because NaN equals nothing, the "value != updatingVal"
        /// tests pass in that state.
        /// </summary>
        private double updatingVal = double.NaN;

        /// <summary>
        /// These properties represent the static data parsed from the XML.
        /// </summary>
        protected readonly string _Key, _Label;
        /// <summary>
        /// These properties represent the static data parsed from the XML.
        /// </summary>
        protected DisplayControlTypes _Type;
        /// <summary>
        /// This read-only field holds a reference to the parent OSVectorDisplay object. It is internal and read-only so all sub-classes can interact with it.
        /// </summary>
        internal readonly IDynamicControlObject controlObject;
        /// <summary>
        /// These properties represent the static data parsed from the XML.
        /// </summary>
        protected double _DefaultValue;
        /// <summary>
        /// These properties represent the static data parsed from the XML.
        /// </summary>
        protected bool _IsReadOnly;
        /// <summary>
        /// These properties represent the static data parsed from the XML.
        /// </summary>
        protected DisplayControlDependency[] _Dependencies;
        //IsPersistent is used as determinor if this type of control can be attached to the persistence manager or not.

        /// <summary>
        /// This property is used as determinor if this type of control can be attached to the persistence manager or not. It comes from the XML.
        /// </summary>
        public bool IsPersistent { get; private set; }

        /// <summary>
        /// This property comes from the XML.
        /// </summary>
        public ResetTypes ResetType { get; private set; }

        /// <summary>
        /// This property comes from the XML and allows the control to listen to its own changes for dependencies.
        /// </summary>
        public bool CanSelfUpdateDependenciesChanged { get; private set; }

       
        /// <summary>
        /// This field holds a dictionary of all controls in the parent object by key, to be used for updating the IsEnabled status based on dependencies.
        /// </summary>
        private Dictionary<string,DynamicControl> AllControls;

        private double _Value;
        private bool _IsDirty;

        #endregion NonPublicDefns


        /// <summary>
        /// This event is fired whenever a property on this object changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This constructor is to be used by sub-classes.
        /// </summary>
        /// <param name="parentDisplay">A reference to the parent <code>OSVectorDisplay</code> object.</param>
        /// <param name="controlInfo">A reference to the <code>OSService.DigitalDisplayControlOption</code> object used to create this object.</param>
        internal DynamicControl(IDynamicControlObject parentDisplay, DisplayControl_XML controlInfo)
        {
            this.controlObject = parentDisplay;
            // The parent holds these handlers, which keeps this control reachable for as long as
            // they stay subscribed.
            parentDisplay.PropertyChanged += new PropertyChangedEventHandler(DisplayPropertyChanged);
            parentDisplay.ControlsCommitted += DisplayControlsCommitted;
            this._Key = controlInfo.Key;
            this._Label = controlInfo.Label;
            this._ControlInfo = controlInfo;
            this._DefaultValue = controlInfo.Default;
            this.IsPersistent = controlInfo.Persistent;
            this.ResetType = controlInfo.Reset;
            this.CanSelfUpdateDependenciesChanged = controlInfo.CanSelfUpdateDependenciesChanged;

            // Only "R", in any case, makes the control read-only. Any other text leaves it
            // writable.
            if (!String.IsNullOrEmpty(controlInfo.Permission))
            {
                if (controlInfo.Permission.ToUpper() == "R")
                {
                    this._IsReadOnly = true;
                }
                else
                {
                    this._IsReadOnly = false;
                }
            }//Else leave false, which is where is is before this if.

            this.DisplayName = controlInfo.Name;

            // A missing dependency list becomes an empty array, so the loops over Dependencies
            // never see null.
            if (controlInfo.Dependencies != null)
            {
                this._Dependencies = new DisplayControlDependency[controlInfo.Dependencies.Length];
                for (int i = 0; i < this._Dependencies.Length; ++i)
                {
                    this._Dependencies[i] = new DisplayControlDependency(controlInfo.Dependencies[i]);
                }
            }
            else
            {
                this._Dependencies = new DisplayControlDependency[0];
            }
            // This runs after every field above is set but before any subclass constructor body,
            // so an override of SetValue sees a half-built object. In EnumDisplayControl,
            // AvailableValues is still null at this point.
            SetValue(controlObject.GetControlValue(_Key));
        }

        /// <summary>
        /// This should be called when all the <code>OSVectorDisplayControl</code> objects have been created and are in their collection for their parent object. (This forwards parents to let the children know who each other are for updating dependencies).
        /// </summary>
        /// <param name="allControls">All the <code>OSVectorDisplayControl</code> objects in the parent <code>OSVectorDisplay</code> object, indexed by key value.</param>
        internal void SetupDependencies(Dictionary<string, DynamicControl> allControls)
        {
            // Must run after every control is in allControls, since the handlers and the final
            // evaluation read from it.
            this.AllControls = allControls;

            var historyKeys = new Dictionary<string, bool>();

            // historyKeys makes the subscription happen once per key, even when several
            // dependencies name the same control. A key missing from allControls throws
            // KeyNotFoundException, so every dependency key must belong to the collection.
            foreach (DisplayControlDependency dependency in Dependencies)
            {
                if (!historyKeys.ContainsKey(dependency.Key))
                {
                    historyKeys.Add(dependency.Key, false);
                }
                if (!historyKeys[dependency.Key])
                {
                    // A dependency on this control's own key is subscribed only when
                    // CanSelfUpdateDependenciesChanged is set. Otherwise BaseValueUpdated
                    // re-evaluates it.
                    if (dependency.Key != this.Key || CanSelfUpdateDependenciesChanged)
                    {
                        allControls[dependency.Key].PropertyChanged += new PropertyChangedEventHandler(UpdateDependenciesChanged);
                        historyKeys[dependency.Key] = true;
                    }
                }
            }

            // Each enum entry wires its own dependencies. This key is passed so that entries do
            // not subscribe to their own parent.
            if (this is EnumDisplayControl)
            {
                EnumDisplayControl thisAsEnum = this as EnumDisplayControl;

                foreach(DisplayControlValue value in thisAsEnum.AvailableValues)
                {
                    value.SetupDependencies(this.Key,allControls);
                }
            }
            // Evaluated once now, so IsEnabled matches the current values before any change
            // arrives.
            UpdateDependencies();
        }

        /// <summary>
        /// This method should be overridden by a child class that needs it.
        /// </summary>
        /// <param name="key">The key of the control being changed.</param>
        /// <param name="value">The value that the control is being changed to.</param>
        /// <returns>If the current value for this control is allowed with the new value for the control specified by key.</returns>
        internal virtual bool IsCurrentValueAllowedForControlChange(string key, double value)
        {
            return true;
        }
     
        /// <summary>
        /// This method should be overridden by a child class that needs it.
        /// </summary>
        /// <param name="key">The key of the control that is going to be changed.</param>
        /// <param name="value">The value that the control is going to be changed to.</param>
        /// <returns>If a desired control change is not allowed, this method returns the value to change this control to as a backup. -1 means not valid value.</returns>
        internal virtual double GetFallbackValueForControlChange(string key,double value)
        {
            return -1;
        }
        #region Dependency Computing and Events
        /// <summary>
        /// This event handler is called whenever a <code>OSVectorDisplayControl</code> object is updated whose Key matches a key which this control is dependent upon.
        /// </summary>
        /// <param name="sender">The object that called this event.</param>
        /// <param name="e">Parameters for this event.</param>
        private void UpdateDependenciesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                UpdateDependencies();
            }
        }

        /// <summary>
        /// This method updates the IsEnabled flag of this value by checking all dependencies and getting the current values.
        /// </summary>
        private void UpdateDependencies()
        {
            // Every dependency must hold. One with Enables true needs the other control to equal
            // Value, and one with Enables false needs it to differ. For {A = 1 enables, B = 0
            // disables}, A = 1 and B = 2 enables this control, while A = 1 and B = 0 disables it.
            // With no dependencies the control is enabled.
            bool canBeEnabled = true;

            foreach (DisplayControlDependency dependency in Dependencies)
            {
                // Written as !(SyncValue >= 0), so both negative and NaN SyncValue take part.
                // Dependencies with a SyncValue of zero or more are left out of the enable check,
                // and keys missing from AllControls are ignored.
                if (!(dependency.SyncValue >= 0) && AllControls.ContainsKey(dependency.Key))
                {
                    if (AllControls[dependency.Key].Value == dependency.Value)
                    {
                        canBeEnabled = canBeEnabled && dependency.Enables;
                    }
                    else
                    {
                        canBeEnabled = canBeEnabled && !dependency.Enables;
                    }
                }
            }
            var oldEnabledVal = this.IsEnabled;
            this.IsEnabled = canBeEnabled;

            // The parent's cache for this key is cleared only on the change from disabled to
            // enabled, not on every evaluation.
            if (this.IsEnabled && this.IsEnabled != oldEnabledVal)
            {
                controlObject.ClearCache(this.Key);
            }
        }
        #endregion
        private void DisplayControlsCommitted(object sender, EventArgs e)
        {
            // Any commit on the parent clears the flag, whichever control was changed.
            IsDirty = false;
        }

        /// <summary>
        /// This event handler is called whenever a property on this object changes
        /// </summary>
        /// <param name="sender">The object that called this event</param>
        /// <param name="e">Parameters for this event</param>
        protected virtual void DisplayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The parent reports a control change with that control's key as the property name.
            if (e.PropertyName == _Key)
            {
                BaseValueUpdated();
            }
        }

        /// <summary>
        /// This method is called whenever the base value for this control is updated. It refreshes dependencies on this control itself and notifies listeners that the value changed.
        /// </summary>
        protected virtual void BaseValueUpdated()
        {
            // Covers dependencies on this control's own key, which SetupDependencies may not have
            // subscribed to.
            if (Dependencies.Any(dep => dep.Key == _Key))
            {
                UpdateDependencies();
            }
            OnPropertyChanged("Value");
        }

        #region PublicProps
        public string Key
        {
            get 
            {
                return _Key;
            }
        }

        public string Label
        {
            get
            {
                return _Label;
            }
        }
        /// <summary>
        /// This property is the display name of this control, taken from the Name in the xml.
        /// </summary>
        public string DisplayName { get; set; }

        public double Value
        {
            get 
            {
                // A NaN cache counts as unknown and is read again from the parent on every get
                // until a number comes back.
                if(double.IsNaN(_Value))
                {
                    _Value = this.controlObject.GetControlValue(_Key);
                }
                return this._Value; 
            }
            set
            {
                // A value equal to the current one, or to the one already in flight, sends
                // nothing. Setting 5 twice before the display answers therefore queues a single
                // command. _Value is not changed here; it follows when the display reports back
                // through SetValue, and the callback re-reads the parent's dirty state.
                if (this.Value != value && value != updatingVal)
                {
                    IsDirty = true;
                    updatingVal = value;
                    DirectHardwareCommand dc = new DirectHardwareCommand(
                        new DynamicControlAction(this.controlObject, this._Key, value,this.controlObject.IsFastUpdate), 
                        (o) => { IsDirty = controlObject.IsControlsDirty; }
                        , null
                        );

                    IOManager.Instance.ExecuteAsyncCommand(dc);
                }
            }
        }

        /// <summary>
        /// Same rules as the Value setter, but the command goes on the synchronous queue. Returns
        /// null when nothing was sent, so a caller must check before waiting on the handle.
        /// </summary>
        public System.Threading.EventWaitHandle SetControlValue(double value)
        {
            if (this.Value != value && value != updatingVal)
            {
                IsDirty = true;
                updatingVal = value;
                DirectHardwareCommand dc = new DirectHardwareCommand(
                    new DynamicControlAction(this.controlObject, this._Key, value, this.controlObject.IsFastUpdate),
                    (o) => { IsDirty = controlObject.IsControlsDirty; }
                    , null
                );

                IOManager.Instance.EnqueueSyncCommand(dc);
                return dc.WaitHandle;
            }else{
                return null;
            }
        }
        /// <summary>
        /// Takes the value reported by the display and clears the pending marker, so later sets
        /// compare against the reported value only.
        /// </summary>
        internal virtual void SetValue(double value)
        {
            if (this._Value != value || value != updatingVal)
            {
                this._Value = value;
                updatingVal = double.NaN;
                OnPropertyChanged("Value");
            }
        }

        public virtual double DefaultValue
        {
            get { return _DefaultValue; }
        }



        public DisplayControlTypes Type
        {
            get { return this._Type; }
        }

        /// <summary>
        /// This property holds the dependencies of this control.
        /// </summary>
        public DisplayControlDependency[] Dependencies
        {
            get { return this._Dependencies; }
        }

        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            protected set
            {
                if (value != this._IsEnabled)
                {
                    this._IsEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        private bool _IsEnabled = true;
        public bool IsReadOnly
        {
            get
            {
                return _IsReadOnly;
            }
        }

        /// <summary>
        /// This property becomes <code>true</code> when something has been changed but the change has not yet been commited to the <code>OSServiceMS.OSVectorDisplay</code> object.
        /// </summary>
        public bool IsDirty
        {
            get { return this._IsDirty; }
            protected set
            {
                if (this._IsDirty != value)
                {
                    this._IsDirty = value;
                    OnPropertyChanged("IsDirty");
                }
            }
        }

        public bool IsFastUpdate
        {
            get { return controlObject.IsFastUpdate; }
        }

        #endregion

        /// <summary>
        /// This method is called by a property setter whenever the property is successfully changed and notifies all listeners that the property has changed.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }

    public class NumericDynamicControl : DynamicControl
    {
        #region NonPublicDefns
        protected double _Min;
        protected double _Max;
        #endregion
        /// <summary>
        /// This constructor is to be used by sub-classes.
        /// </summary>
        /// <param name="parentDisplay">A reference to the parent <code>OSVectorDisplay</code> object.</param>
        /// <param name="controlInfo">A reference to the <code>OSService.DigitalDisplayControlOption</code> object used to create this object.</param>
        internal NumericDynamicControl(IDynamicControlObject parentDisplay, DisplayControl_XML controlInfo)
            : base(parentDisplay, controlInfo)
        {
            this._Type = DisplayControlTypes.Numeric;
            this._Min = controlInfo.Min;
            this._Max = controlInfo.Max;
        }

        #region PublicProps

        /// <summary>
        /// This property holds the minimum allowed value of this control based on the currently selected channel.
        /// </summary>
        public Double Min
        {
            get
            {
                return this._Min;
            }
            private set
            {
                if (value != this._Min)
                {
                    this._Min = value;
                    OnPropertyChanged("Min");
                }
            }
        }

        /// <summary>
        /// This property holds the maximum allowed value of this control based on the currently selected channel.
        /// </summary>
        public Double Max
        {
            get
            {
                return this._Max;
            }
            private set
            {
                if (this._Max != value)
                {
                    this._Max = value;
                    OnPropertyChanged("Max");
                }
            }
        }
        #endregion PublicProps
    }
    /// <summary>
    /// Min, Max and Increment come from the XML and change afterwards only through DynamicUpdate.
    /// </summary>
    public class RangedDisplayControl : DynamicControl
    {
        #region NonPublicDefns
        protected double _Min, _Max, _Increment;
        #endregion
        /// <summary>
        /// This constructor is to be used by sub-classes.
        /// </summary>
        /// <param name="parentDisplay">A reference to the parent <code>OSVectorDisplay</code> object.</param>
        /// <param name="controlInfo">A reference to the <code>OSService.DigitalDisplayControlOption</code> object used to create this object.</param>
        internal RangedDisplayControl(IDynamicControlObject parentDisplay, DisplayControl_XML controlInfo)
            : base(parentDisplay, controlInfo)
        {
            this._Type = DisplayControlTypes.Ranged;
            this._Min = controlInfo.Min;
            this._Max = controlInfo.Max;
            this._Increment = controlInfo.Increment;
            this.Linearity = controlInfo.Linearity;
        }

        #region PublicProps

        /// <summary>
        /// This property holds the minimum allowed value of this control based on the currently selected channel.
        /// </summary>
        public Double Min
        {
            get
            {
                return this._Min;
            }
            private set
            {
                if (value != this._Min)
                {
                    this._Min = value;
                    OnPropertyChanged("Min");
                }
            }
        }

        /// <summary>
        /// This property holds the maximum allowed value of this control based on the currently selected channel.
        /// </summary>
        public Double Max
        {
            get
            {
                return this._Max;
            }
            private set
            {
                if (this._Max != value)
                {
                    this._Max = value;
                    OnPropertyChanged("Max");
                }
            }
        }

        /// <summary>
        /// This property holds the minimum allowed increment of this control based on the currently selected channel.
        /// </summary>
        public Double Increment
        {
            get
            {
                return this._Increment;
            }
            private set
            {
                if (value != this._Increment)
                {
                    this._Increment = value;
                    OnPropertyChanged("Increment");
                }
            }
        }

        public double Linearity { get; private set; }

        #endregion PublicProps
        /// <summary>
        /// Max is set before Min, and each raises its change only when it differs. The default
        /// changes without any notification.
        /// </summary>
        public void DynamicUpdate(double min, double max, double increment, double defaultVal)
        {
            this.Max = max;
            this.Min = min;
            this.Increment = increment;
            this._DefaultValue = defaultVal;
        }
    }
    public class BoolDisplayControl : DynamicControl
    {
        internal BoolDisplayControl(IDynamicControlObject parentDisplay, DisplayControl_XML controlInfo)
            : base(parentDisplay, controlInfo)
        {
            this._Type = DisplayControlTypes.Bools;
        }

        /// <summary>
        /// This method is called by subclasses whenever the base value for this control is updated. iT NOTIFIES OTHER OBJECTS THAT THE BOOL VALUE FOR THIS CONTROL UPDATED.
        /// </summary>
        protected override void BaseValueUpdated()
        {
            // Adds the BoolValue and BoolValueAsync notifications on top of the base refresh.
            base.BaseValueUpdated();
            OnPropertyChanged("BoolValue");
            OnPropertyChanged("BoolValueAsync");
        }

        /// <summary>
        /// This property holds the bool representation of <code>Value</code>
        /// </summary>
        public bool BoolValue
        {
            get
            {
                // Only exactly 1 reads as true; any other value reads as false.
                return Value == 1;
            }
            set
            {
                // Sends 1 or 0. There is no pending-value check here, so only the last reported
                // value stops a repeat send.
                if (this.BoolValue != value)
                {
                    IsDirty = true;
                    DirectHardwareCommand dc = new DirectHardwareCommand(
                         new DynamicControlAction(this.controlObject, this._Key,value ? 1 : 0, controlObject.IsFastUpdate), 
                        (o) => { IsDirty = controlObject.IsControlsDirty; },
                         null
                        );
                    IOManager.Instance.ExecuteAsyncCommand(dc);
                }
            }
        }

        internal override void SetValue(double value)
        {
            // Compared through the Value getter, so a NaN cache is refreshed from the parent
            // first.
            if (this.Value != value)
            {
                base.SetValue(value);
                OnPropertyChanged("BoolValue");
            }
        }
    }
    public class EnumDisplayControl : DynamicControl
    {
        #region NonPublicDefns
        /// <summary>
        /// These properties represent the static data parsed from the XML.
        /// </summary>
        protected ReadOnlyCollection<DisplayControlValue> _AvailableValues;

        #endregion

        /// <summary>
        /// This constructor is to be used by sub-classes.
        /// </summary>
        /// <param name="parentDisplay">A reference to the parent <code>OSVectorDisplay</code> object.</param>
        /// <param name="controlInfo">A reference to the <code>OSService.DigitalDisplayControlOption</code> object used to create this object.</param>
        internal EnumDisplayControl(IDynamicControlObject parentDisplay, DisplayControl_XML controlInfo)
            : base(parentDisplay, controlInfo)
        {
            // The base constructor has already called SetValue, which may have filled the list
            // from the display. That list is replaced here and generated again below when
            // QueryValues is set.
            List<DisplayControlValue> emptyVals = new List<DisplayControlValue>();
            _AvailableValues = new ReadOnlyCollection<DisplayControlValue>(emptyVals);
            this._Type = DisplayControlTypes.Enums;
            if (controlInfo.AvailableValues != null)
            {
                emptyVals = new List<DisplayControlValue>();
                for (int i = 0; i < controlInfo.AvailableValues.Length; i++)
                {
                    emptyVals.Add(new DisplayControlValue(controlInfo.AvailableValues[i]));
                }

                this._AvailableValues = new ReadOnlyCollection<DisplayControlValue>(emptyVals);
            }
            if (this._ControlInfo.QueryValues)
            {
                GenerateDynamicValues();
            }
        }

        /// <summary>
        /// This method is what is called whenever a value that effects what <code>AvailableValues</code> should contain, it generates the new array of values that this control can holds.
        /// </summary>
        private void GenerateDynamicValues()
        {
            List<DisplayControlValue> availableValues = new List<DisplayControlValue>();

            string values = controlObject.GetControlValuesList(_Key);
            string[] parsedValues = new string[0];
            if (values != null)
            {
                // The reply is a flat list of value,name pairs. For "0,Off,1,On," the split gives
                // five parts: i takes 0 and 2, and the lone trailing part is never read. A null
                // reply yields an empty list. Names cannot contain commas, and double.Parse uses
                // the current culture and throws on non-numeric text.
                parsedValues = values.Split(',');
            }
            //Last would end in a comma producing an extra.
            for (int i = 0; i < parsedValues.Length - 1; i += 2)
            {
                double newValue = double.Parse(parsedValues[i]);
                string newName = parsedValues[i + 1];

                availableValues.Add(new DisplayControlValue(newName, newValue));
            }

            // AvailableValues is null when this runs from the base constructor. The list is
            // replaced and announced only when a name or value differs at some position.
            if (this.AvailableValues == null || !ListMatch(this.AvailableValues.ToList(), availableValues))
            {
                this._AvailableValues = new ReadOnlyCollection<DisplayControlValue>(availableValues);
                OnPropertyChanged("AvailableValues");
            }
        }

        /// <summary>
        /// Order-sensitive: the same entries in another order count as different.
        /// </summary>
        private bool ListMatch(List<DisplayControlValue> listA, List<DisplayControlValue> listB)
        {
            if (listA.Count() != listB.Count())
            {
                return false;
            }
            else
            {
                for (int i = 0; i < listA.Count(); i++)
                {
                    if (listA[i] != listB[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }


        /// <summary>
        /// Overriden from base class so <code>GenerateDynamicValues()</code> can be called.
        /// </summary>
        /// <param name="value">See base class documentation.</param>
        internal override void SetValue(double value)
        {
            // The list is regenerated before the value is stored, so listeners of Value see
            // matching entries. Entries built from the reply carry no dependencies.
            if (this._ControlInfo.QueryValues)
            {
                GenerateDynamicValues();
            }         
            base.SetValue(value);
        }



        #region Dependency Computing and Events
        /// <summary>
        /// This method overrides the base class method to specifically process on <code>AvailableValues</code>.
        /// </summary>
        internal override bool IsCurrentValueAllowedForControlChange(string key, double value)
        {
            if (!base.IsCurrentValueAllowedForControlChange(key, value))
            {
                return false;
            }

            // A change to this control's own key is always allowed. For any other key the current
            // entry decides, and a current value that is not in the list allows any change.
            if (key == Key)
            {
                return true;
            }
            else
            {
                DisplayControlValue currVal = this.AvailableValues.FirstOrDefault(v => v.Value == this.Value);
                if (currVal != null)
                {
                    return currVal.IsValueAllowedForControlChange(key, value);
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// This method overrides the base class method to specifically process on <code>AvailableValues</code>.
        /// </summary>
        internal override double GetFallbackValueForControlChange(string key, double value)
        {
            if (key == Key)
            {
                return -1;
            }
            else
            {
                DisplayControlValue currVal = this.AvailableValues.FirstOrDefault(v => v.Value == this.Value);
                if (currVal != null)
                {
                    double backup = currVal.GetFallbackValueForControlChange(key, value);
                    // A negative fallback from the entry counts as none, so -1 and -2 alike fall
                    // through to the base result of -1.
                    if (backup >= 0)
                    {
                        return backup;
                    }
                }
                return base.GetFallbackValueForControlChange(key, value);
            }
        }
        #endregion

        #region PublicProps
        /// <summary>
        /// This collection holds the currently allowed values for this control.
        /// </summary>
        public ReadOnlyCollection<DisplayControlValue> AvailableValues
        {
            get { return _AvailableValues; }
        }

        /// <summary>
        /// This methods removes a DigitalDisplayControlValue from the available values for this control.
        /// </summary>
        /// <param name="valToRemove">The value to remove.</param>
        /// <returns>If the value was removed.</returns>
        public bool RemoveAvailableValue(DisplayControlValue valToRemove)
        {
            bool result = false;
            // Entries match by Name and Value, so an equal instance that is not the one in the
            // list still removes it. The wrapper is rebuilt because a ReadOnlyCollection cannot be
            // changed in place.
            if (_AvailableValues.Contains(valToRemove))
            {
                List<DisplayControlValue> availableValues = _AvailableValues.ToList();
                result = availableValues.Remove(valToRemove);
                this._AvailableValues = new ReadOnlyCollection<DisplayControlValue>(availableValues);
                this.OnPropertyChanged("AvailableValues");
            }
            return result;
        }
        #endregion
    }
    public class TextDisplayControl : DynamicControl
    {
        #region NonPublicDefns

        private string _TextValue;

        /// <summary>
        /// This holds the last real value from the output driver for async get.
        /// </summary>
        private string lastTextValue = "";

        #endregion NonPublicDefns

        /// <summary>
        /// This constructor is to be used by sub-classes.
        /// </summary>
        /// <param name="parentDisplay">A reference to the parent <code>OSVectorDisplay</code> object.</param>
        /// <param name="controlInfo">A reference to the <code>OSService.DigitalDisplayControlOption</code> object used to create this object.</param>
        internal TextDisplayControl(IDynamicControlObject parentDisplay, DisplayControl_XML controlInfo)
            : base(parentDisplay, controlInfo)
        {
            this._Type = DisplayControlTypes.String;
            _TextValue = controlObject.GetControlTextValue(_Key);
        }

        /// <summary>
        /// This method is called by subclasses whenever the base value for this control is updated. It notifies other objects that the text value for this control updated.
        /// </summary>
        protected override void BaseValueUpdated()
        {
            // Does not call the base method, so dependencies on this control's own key are not
            // re-evaluated here and "Value" is not raised. The key itself is raised as a property
            // name instead.
            OnPropertyChanged("TextValue");
            OnPropertyChanged("TextValueAsync");
            OnPropertyChanged(this._Key);
        }

        public string TextValue
        {
            get {
               
                // A null cache is read again from the parent on each get until text comes back.
                if (_TextValue == null)
                {
                    _TextValue = controlObject.GetControlTextValue(_Key);
                }
                return _TextValue;
            }
            set
            {
                // The cached text is not changed here; it changes when SetTextValue reports the
                // display's text.
                if (this.TextValue != value)
                {
                    IsDirty = true;
                    DirectHardwareCommand dc = new DirectHardwareCommand(
                        new SetTextDisplayControl(this.controlObject, this._Key, value, controlObject.IsFastUpdate)
                        , (o) => { IsDirty = controlObject.IsControlsDirty; }
                        , null
                        );

                    IOManager.Instance.ExecuteAsyncCommand(dc);
                }
            }
        }

        internal void SetTextValue(string value)
        {
            if (this._TextValue != value)
            {
                this._TextValue = value;
                System.Threading.ThreadPool.QueueUserWorkItem(GetActualText);
                OnPropertyChanged("TextValue");
                // Raising "Value" as well lets controls that depend on this one re-evaluate, since
                // they listen for "Value" only.
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// This property holds an async value that will contain the value from the output driver.
        /// </summary>
        public string TextValueAsync
        {
            get { return lastTextValue; }
        }

        /// <summary>
        /// This method is called whenever the nonasync <code>TextValue</code> property is changed on the controller and is responsible for updating the properties appropriately.
        /// </summary>
        private void GetActualText(object state)
        {
            string newTextValue;         
            newTextValue = controlObject.GetControlTextValue(_Key); 
            
            bool valChanged = newTextValue != lastTextValue;
            this.lastTextValue = newTextValue;
            if (valChanged)
            {
                BaseValueUpdated();
            }         
        }
    }
    public class ButtonDisplayControl : DynamicControl
    {
        /// <summary>
        /// This constructor is to be used by sub-classes.
        /// </summary>
        /// <param name="parentDisplay">A reference to the parent <code>OSVectorDisplay</code> object.</param>
        /// <param name="controlInfo">A reference to the <code>OSService.DigitalDisplayControlOption</code> object used to create this object.</param>
        internal ButtonDisplayControl(IDynamicControlObject parentDisplay, DisplayControl_XML controlInfo)
            : base(parentDisplay, controlInfo)
        {
            this._Type = DisplayControlTypes.Button;
        }
    }

    public class BlankDisplayControl : DynamicControl
    {
        /// <summary>
        /// This constructor is to be used by sub-classes.
        /// </summary>
        /// <param name="parentDisplay">A reference to the parent <code>OSVectorDisplay</code> object.</param>
        /// <param name="controlInfo">A reference to the <code>OSService.DigitalDisplayControlOption</code> object used to create this object.</param>
        internal BlankDisplayControl(IDynamicControlObject parentDisplay, DisplayControl_XML controlInfo)
            : base(parentDisplay, controlInfo)
        {
            this._Type = DisplayControlTypes.Blank;
        }
    }

    public class HiddenDisplayControl : DynamicControl
    {
        /// <summary>
        /// This constructor is to be used by sub-classes.
        /// </summary>
        /// <param name="parentDisplay">A reference to the parent <code>OSVectorDisplay</code> object.</param>
        /// <param name="controlInfo">A reference to the <code>OSService.DigitalDisplayControlOption</code> object used to create this object.</param>
        internal HiddenDisplayControl(IDynamicControlObject parentDisplay, DisplayControl_XML controlInfo)
            : base(parentDisplay, controlInfo)
        {
            this._Type = DisplayControlTypes.Hidden;
        }


    }

    /// <summary>
    /// This class is used to represent what values a control can have of enum values.
    /// </summary>
    public class DisplayControlValue : INotifyPropertyChanged
    {
        #region PublicProps
        /// <summary>
        /// Property for the event <c>PropertyChanged</c>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This property is the name that displayed for the value.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// This property is the value to associated with the display control.
        /// </summary>
        public double Value { get; private set; }
        #endregion

        #region NonPublicDefns

        /// <summary>
        /// These properties represent the static data parsed from the XML.
        /// </summary>
        protected DisplayControlDependency[] _Dependencies;

        /// <summary>
        /// This field holds a dictionary of all controls in the parent object by key, to be used for updating the IsEnabled status based on dependencies.
        /// </summary>
        private Dictionary<string, DynamicControl> AllControls;
        #endregion NonPublicDefns
    public System.Windows.Visibility Visibility
        {
            get
            {
                // Disabled entries collapse rather than hide, so they take no layout space.
                if (_IsEnabled)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                // Raises both notifications on every set, even when the value is unchanged.
                this._IsEnabled = value;
                OnPropertyChanged("IsEnabled");
                OnPropertyChanged("Visibility");
            }
        }
        private bool _IsEnabled = true;
        /// <summary>
        /// This property holds a reference to the array of dependencies.
        /// </summary>
        public DisplayControlDependency[] Dependencies
        {
            get { return this._Dependencies; }
        }

        /// <summary>
        /// This constructor is to be used by sub-classes.
        /// </summary>
        /// <param name="xmlData">A reference to the DisplayControlValue_XML object used to create this object.</param>
        public DisplayControlValue(DisplayControlValue_XML xmlData)
        {
            this.Name = xmlData.Name;
            this.Value = xmlData.Value;

            if (xmlData.Dependencies != null)
            {
                this._Dependencies = new DisplayControlDependency[xmlData.Dependencies.Length];
                for (int i = 0; i < this._Dependencies.Length; ++i)
                {
                    this._Dependencies[i] = new DisplayControlDependency(xmlData.Dependencies[i]);
                }
            }
            else
            {
                this._Dependencies = new DisplayControlDependency[0];
            }
        }

        /// <summary>
        /// This constructor creates a value without dependencies.
        /// </summary>
        /// <param name="name">The name that is displayed for the value.</param>
        /// <param name="value">The value associated with the display control.</param>
        public DisplayControlValue(string name, double value)
        {
            this.Name = name;
            this.Value = value;
            this._Dependencies = new DisplayControlDependency[0];
        }

        /// <summary>
        /// This should be called when all the <code>DisplayControlValue</code> objects have been created and are in their collection for their parent object. (This forwards parents to let the children know who each other are for updating dependencies).
        /// </summary>
        /// <param name="allControls">All the <code>DynamicControl</code> objects in the parent <code>OSVectorDisplay</code> object, indexed by key value.</param>
        internal void SetupDependencies(string parentKey,Dictionary<string, DynamicControl> allControls)
        {
            this.AllControls = allControls;

            var historyKeys = new Dictionary<string, bool>();

            foreach (DisplayControlDependency dependency in Dependencies)
            {
                if (!historyKeys.ContainsKey(dependency.Key))
                {
                    historyKeys.Add(dependency.Key, false);
                }
                // Dependencies on the parent control are not subscribed; the parent consults them
                // through IsValueAllowedForControlChange and GetFallbackValueForControlChange.
                // UpdateDependencies still evaluates them, once below and again whenever another
                // subscribed control changes.
                if (!historyKeys[dependency.Key] && dependency.Key != parentKey)
                {
                    allControls[dependency.Key].PropertyChanged += new PropertyChangedEventHandler(UpdateDependenciesChanged);
                    historyKeys[dependency.Key] = true;
                }
            }
            UpdateDependencies();
        }

        #region Dependency Computing and Events
        /// <summary>
        /// This event handler is called whenever a <code>DynamicControl</code> object is updated whose Key matches a key which this control is dependent upon.
        /// </summary>
        /// <param name="sender">The object that called this event.</param>
        /// <param name="e">Parameters for this event.</param>
        private void UpdateDependenciesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                UpdateDependencies();
            }
        }

        /// <summary>
        /// This method updates the IsEnabled flag of this value by checking all dependencies and getting the current values.
        /// </summary>
        private void UpdateDependencies()
        {
            bool canBeEnabled = true;

            foreach (DisplayControlDependency dependency in Dependencies)
            {
                // SyncValue is not checked here, so every dependency with a known key counts.
                if (AllControls.ContainsKey(dependency.Key))
                {
                    if (AllControls[dependency.Key].Value == dependency.Value)
                    {
                        canBeEnabled = canBeEnabled && dependency.Enables;
                    }
                    else
                    {
                        canBeEnabled = canBeEnabled && !dependency.Enables;
                    }
                }
            }
            this.IsEnabled = canBeEnabled;
        }

        /// <summary>
        /// This method is called by the <code>DynamicControl</code> this value belongs to, so it can interact it with it to ensure values that will be set are valid.
        /// </summary>
        /// <param name="key">The key of the control being changed.</param>
        /// <param name="value">The value that the control is being changed to.</param>
        /// <returns>If the current value for this control is allowed with the new value for the control specified by key.</returns>
        public bool IsValueAllowedForControlChange(string key, double value)
        {
            bool result = true;

            // Only dependencies on the changing key count, and with none the change is allowed.
            // For {X = 2 enables}, changing X to 2 is allowed and changing it to 3 is not.
            foreach (DisplayControlDependency dependency in Dependencies)
            {
                if (dependency.Key == key)
                {
                    if (dependency.Value == value)
                    {
                        result = result && dependency.Enables;
                    }
                    else
                    {
                        result = result && !dependency.Enables;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method is called by the <code>DynamicControl</code> this value belongs to, so it can interact it with it to ensure values that will be set are valid.
        /// </summary>
        /// <param name="key">The key of the control being changed.</param>
        /// <param name="value">The value that the control is being changed to.</param>
        /// <returns>If the control should be changed to a different value, returns that value (-1 if no fallback was found).</returns>
        public double GetFallbackValueForControlChange(string key, double value)
        {
            double result = -1;

            foreach (DisplayControlDependency dependency in Dependencies)
            {
                // The first dependency that names both the key and the exact value wins; -1 means
                // none.
                if (dependency.Key == key && dependency.Value == value)
                {
                    result = dependency.FallbackValue;
                    break;
                }
            }
            return result;
        }
        #endregion

        #region Object Overrides

        /// <summary>
        /// This method is overriden to allow the static equals method to work properly.
        /// </summary>
        /// <param name="lhObj">The object on the left side of the == operator.</param>
        /// <param name="rhObj">The object on the right side of the == operator.</param>
        /// <returns>If the objects are equal.</returns>
        public static bool operator ==(DisplayControlValue lhObj, DisplayControlValue rhObj)
        {
            if (lhObj is null || rhObj is null)
            {
                return lhObj is null && rhObj is null;
            }

            // Dependencies take no part in equality.
            return lhObj.Name == rhObj.Name && lhObj.Value == rhObj.Value;
        }

        /// <summary>
        /// This method is overriden to allow the static not equals method to work properly.
        /// </summary>
        /// <param name="lhObj">The object on the left side of the == operator.</param>
        /// <param name="rhObj">The object on the right side of the == operator.</param>
        /// <returns>If the objects are not equal.</returns>
        public static bool operator !=(DisplayControlValue lhObj, DisplayControlValue rhObj)
        {
            return !(lhObj == rhObj);
        }

        /// <summary>
        /// This method is overriden when the operator== was overriden.
        /// </summary>
        /// <returns>Hashcode for this object.</returns>
        public override int GetHashCode()
        {
            int hashCode = Value.GetHashCode();
            if (Name != null)
            {
                hashCode ^= Name.GetHashCode();
            }
            return hashCode;
        }

        /// <summary>
        /// This method is overriden when the operator== was overriden.
        /// </summary>
        /// <param name="obj">The objct to check equaltiy with.</param>
        /// <returns>Whether this object is equal to the other.</returns>
        public override bool Equals(object obj)
        {
            return this == obj as DisplayControlValue;
        }

        public override string ToString()
        {
            // For example, a value of 1/3 prints as "Name 0.33333" and 2 prints as "Name 2".
            return Name + " " + Value.ToString("0.#####");
        }
        #endregion
        protected void OnPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// A rule that makes a control or an enum entry depend on another control's value. With Enables
    /// true it holds when that control equals Value; with Enables false it holds when that control
    /// differs.
    /// </summary>
    public class DisplayControlDependency
    {
        #region PublicProps
        /// <summary>
        /// This property represents the value that this dependency is based on associated with the Key.
        /// </summary>
        public double Value { get; private set; }
        /// <summary>
        /// This property represents the key for the display control that this display control is dependent on.
        /// </summary>
        public string Key { get; private set; }
        /// <summary>
        /// This property represents whether or not this dependency means when <code>Key</code> is <code>Value</code>
        /// this display control is enabled.
        /// </summary>
        public bool Enables { get; private set; }

        /// <summary>
        /// Controls leave dependencies with a SyncValue of zero or more out of their enable check;
        /// enum entries do not look at it.
        /// </summary>
        public double SyncValue { get; private set; }

        public double FallbackValue { get; private set; }
        #endregion
        public DisplayControlDependency(DisplayControlDependency_XML xmlData)
        {
            this.Value = xmlData.Value;
            this.Key = xmlData.Key;
            this.Enables = xmlData.Enables;
            this.SyncValue = xmlData.SyncValue;
            this.FallbackValue = xmlData.FallbackValue;
        }
    }
}



namespace Cal.CalIO
{
    class SetGamutRGBCommand : IDisplayIOCommand
    {
        #region NonPublicDefns
        private CalAppPlatform.GamutColor _Color;
        private bool _UpdateNow;
        #endregion
        double Red, Green, Blue;

        public bool IsLongRunning => false;
        public SetGamutRGBCommand(double red, double green, double blue, CalAppPlatform.GamutColor color, bool updateNow)
        {
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
            _Color = color;
            _UpdateNow = updateNow;
        }

        public void Execute(CalDisplay display)
        {
            // A false return from the display becomes an exception, so callers see failure only as
            // a thrown Exception.
            bool error = !display.SetGamutRGB(_Color, Red, Green, Blue, _UpdateNow);

            if (error)
            {
                throw new Exception("Display cannot set RGB");
            }
        }
    }

    internal class SetFullGamut : IDisplayIOCommand
    {
        ICollection<IGamutSingleCommand> CommandsToExecute;

        public bool IsLongRunning => false;

        public SetFullGamut(ICollection<IGamutSingleCommand> commandsToExecute)
        {
            this.CommandsToExecute = commandsToExecute;
        }

        public void Execute(CalDisplay myDisplay)
        {
            // Runs in collection order, and a throw stops the remaining items; items already run
            // are not undone here. Any type other than RGB is sent as HSL.
            foreach (var itm in CommandsToExecute)
            {
                if (itm.CommandControlType == CMS_CommandType.RGB)
                {
                    SetGamutRGB_IOCommand CommandToExecute = new SetGamutRGB_IOCommand(itm as IGamutRGBSingle);
                    CommandToExecute.Execute(myDisplay);
                }
                else
                {
                    SetGamutHSL_IOCommand CommandToExecute = new SetGamutHSL_IOCommand(itm as IGamutHSLSingle);
                    CommandToExecute.Execute(myDisplay);
                }
            }

        }

    }

    internal class SetSingleGamut : IDisplayIOCommand
    {
        IGamutSingleCommand CommandToExecute;

        public bool IsLongRunning => false;

        public SetSingleGamut(IGamutSingleCommand commandToExecute)
        {
            this.CommandToExecute = commandToExecute;
        }

        public void Execute(CalDisplay myDisplay)
        {
            // Here any type other than HSL is sent as RGB, the opposite default from SetFullGamut.
            if (CommandToExecute.CommandControlType == CMS_CommandType.HSL)
            {
                SetGamutHSL_IOCommand CommandToExecute1 = new SetGamutHSL_IOCommand(CommandToExecute as IGamutHSLSingle);
                CommandToExecute1.Execute(myDisplay);
            }
            else
            {
                SetGamutRGB_IOCommand CommandToExecute1 = new SetGamutRGB_IOCommand(CommandToExecute as IGamutRGBSingle);
                CommandToExecute1.Execute(myDisplay);
            }


        }






    }




}
