/*
 * Exposes display calibration controls to WPF bindings. InteractiveCMS_Controls reads the color
 * management set from a hardware context's display response and wraps each of its six color nodes
 * in an InteractiveCMS_ControlNode. Each wrapper forwards reads and writes to its node and
 * re-raises that node's change notifications under the same property names.
 * RangeInteractiveDisplayControl and BoolInteractiveDisplayControl wrap ranged and boolean display
 * controls and build a bound slider or check box for them. Disposing the collection disposes each
 * node wrapper, which unhooks it from its node.
 */
using System;
using System.Collections.Generic;
using CalAppPlatform;
using CalMAN_Workflow;
using System.ComponentModel;

namespace CalUI
{
    using Cal = global::Cal.CalIO;

    public class InteractiveCMS_Controls : IDisposable, INotifyPropertyChanged
    {
        private List<InteractiveCMS_ControlNode> _CMS_ControlNodes;
        /// <summary>
        /// Setting a different list instance raises PropertyChanged for CMS_ControlNodes; assigning
        /// the same instance does nothing.
        /// </summary>
        public List<InteractiveCMS_ControlNode> CMS_ControlNodes {
            get { return _CMS_ControlNodes; }
            set
            {
                if (_CMS_ControlNodes != value)
                {
                    _CMS_ControlNodes = value;
                    NotifyPropertyChanged("CMS_ControlNodes");
                }
            }
        }
        /// <summary>
        /// The color management set is read once, here. The list order is red, green, blue, cyan,
        /// magenta, yellow, so index 0 is red and index 5 is yellow. Every node shares this context
        /// and later reads its step sizes from it.
        /// </summary>
        public InteractiveCMS_Controls(Cal.IHardwareConsumer ioContext)
        {
            Cal.CMS_Controls cms = ioContext.DisplayResponse.CMS;
            // Assigning through the property raises PropertyChanged before any node is added; the
            // later Add calls raise no notification, since List does not report changes.
            CMS_ControlNodes = new List<InteractiveCMS_ControlNode>();
            InteractiveCMS_ControlNode nodeR = new InteractiveCMS_ControlNode(cms.RedControl, ioContext);
            CMS_ControlNodes.Add(nodeR);
            InteractiveCMS_ControlNode nodeG = new InteractiveCMS_ControlNode(cms.GreenControl, ioContext);
            CMS_ControlNodes.Add(nodeG);
            InteractiveCMS_ControlNode nodeB = new InteractiveCMS_ControlNode(cms.BlueControl, ioContext);
            CMS_ControlNodes.Add(nodeB);
            InteractiveCMS_ControlNode nodeC = new InteractiveCMS_ControlNode(cms.CyanControl, ioContext);
            CMS_ControlNodes.Add(nodeC);
            InteractiveCMS_ControlNode nodeM = new InteractiveCMS_ControlNode(cms.MagentaControl, ioContext);
            CMS_ControlNodes.Add(nodeM);
            InteractiveCMS_ControlNode nodeY = new InteractiveCMS_ControlNode(cms.YellowControl, ioContext);
            CMS_ControlNodes.Add(nodeY);
            
        }
        #region INotify
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is subscribed.
        /// </summary>
        protected void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// disposing is true from Dispose and false from the finalizer. Only the Dispose path
        /// disposes the node wrappers, while both paths drop the list. The disposedValue guard
        /// makes any later call a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (InteractiveCMS_ControlNode n in CMS_ControlNodes)
                    {
                        n.Dispose();
                    }
                }
                // Goes through the property setter, so listeners see CMS_ControlNodes change to
                // null.
                CMS_ControlNodes = null;

            }

            disposedValue = true;
        }
        
         ~InteractiveCMS_Controls() {
           // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
           Dispose(false);
         }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Finalization is skipped once cleanup has already run through Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
    public class InteractiveCMS_ControlNode : IDisposable, INotifyPropertyChanged
    {
        Cal.IHardwareConsumer context;
        private Cal.CMS_ControlNode _Node;
        /// <summary>
        /// The node's PropertyChanged event holds a reference to this wrapper until Dispose removes
        /// the subscription.
        /// </summary>
        public InteractiveCMS_ControlNode(Cal.CMS_ControlNode node, Cal.IHardwareConsumer ioContext)
        {
            _Node = node;
            context = ioContext;
            _Node.PropertyChanged += _Node_PropertyChanged;
        }
        /// <summary>
        /// Re-raises each node notification under the node's own property name. A binding to a
        /// wrapper property refreshes only when that name matches it, as with Hue, Saturation,
        /// Luminance or Color.
        /// </summary>
        private void _Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }

        public bool IsHueEnabled {
            get
            {
                return _Node.HueEnabled;
            }
        }
        public double Hue {
            get
            {
                return _Node.Hue;
            }
            set
            {
                // Writes only a changed value and raises nothing itself; bound views update when
                // the node reports the change back through _Node_PropertyChanged.
                if (_Node.Hue != value)
                {
                    _Node.Hue = value;
                }
            }
        }
        public bool IsSaturationEnabled {
            get
            {
                return _Node.SaturationEnabled;
            }
        }
        public double Saturation {
            get
            {
                return _Node.Saturation;
            }
            set
            {
                if (_Node.Saturation != value)
                {
                    _Node.Saturation = value;
                }
            }
        }
        public bool IsLuminanceEnabled {
            get
            {
                return _Node.LuminanceEnabled;
            }
        }
        public double Luminance {
            get
            {
                return _Node.Luminance;
            }
            set
            {
                if (value != _Node.Luminance)
                {
                    _Node.Luminance = value;
                }
            }
        }
        public bool IsHueDirty {
            get
            {
                return (_Node.IsHueDirty);
            }
        }
        public bool IsLuminanceDirty {
            get
            {
                return (_Node.IsLuminanceDirty);
            }
        }
        public bool IsSaturationDirty {
            get
            {
                return (_Node.IsSaturationDirty);
            }
        }
        public GamutColor Color {
            get
            {
                return _Node.Color;
            }
        }
        /// <summary>
        /// Reads the step size from the context's display response on every get. If that read
        /// throws, 1.0 is returned so a binding still gets a usable step.
        /// </summary>
        public double StepSize {
            get
            {
                try
                {
                    return context.DisplayResponse.CMS_StepSize;
                }
                catch
                {
                    return 1.0;
                }
            }
        }
        /// <summary>
        /// Uses the same 1.0 fallback as StepSize, here for the native step size.
        /// </summary>
        public double NativeStepSize {
            get
            {
                try
                {
                    return context.DisplayResponse.CMS_NativeStepSize;
                }
                catch
                {
                    return 1.0;
                }
            }
        }
        #region INotify
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only the Dispose path unhooks from the node's PropertyChanged. Both paths clear the node
        /// and the context, after which the wrapper's properties can no longer be read.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _Node.PropertyChanged -= _Node_PropertyChanged;
                }
                _Node = null;
                context = null;
            }

            disposedValue = true;
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~InteractiveCMS_ControlNode()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion
    }
    /// <summary>
    /// Adds the ranged control's Min, Max and Increment as read-only bindable values and marks
    /// ControlType as Ranged.
    /// </summary>
    public class RangeInteractiveDisplayControl : BaseInteractiveDisplayControl
    {
        private Cal.RangedDisplayControl rangeControl;
        public RangeInteractiveDisplayControl(Cal.RangedDisplayControl control) : base(control)
        {
            rangeControl = control;
            ControlType = Cal.DisplayControlTypes.Ranged;
        }
        public double Min {
            get
            {
                return rangeControl.Min;
            }
        }
        public double Max {
            get
            {
                return rangeControl.Max;
            }
        }
        public double Increment {
            get
            {
                return rangeControl.Increment;
            }
        }
        /// <summary>
        /// Builds a new SliderTextBox on each call, bound to this object's ControlValue, Min, Max
        /// and Increment. Each binding names this object as Source, so the bindings do not depend
        /// on the slider's DataContext.
        /// </summary>
        public override object GetVisuals()
        {
            SliderTextBox retVal = new SliderTextBox();
            retVal.SetBinding(SliderTextBox.TheValueProperty, new System.Windows.Data.Binding("ControlValue") { Source = this });
            retVal.SetBinding(SliderTextBox.MinimumProperty, new System.Windows.Data.Binding("Min") { Source = this });
            retVal.SetBinding(SliderTextBox.MaximumProperty, new System.Windows.Data.Binding("Max") { Source = this });
            retVal.SetBinding(SliderTextBox.IncrementProperty, new System.Windows.Data.Binding("Increment") { Source = this });
            return retVal;
        }
    }
    /// <summary>
    /// BoolValue reads and writes the wrapped control directly, with no change check or
    /// notification in this class.
    /// </summary>
    public class BoolInteractiveDisplayControl : BaseInteractiveDisplayControl
    {
        private Cal.BoolDisplayControl boolControl;
        public BoolInteractiveDisplayControl(Cal.BoolDisplayControl control) : base(control)
        {
            boolControl = control;
            ControlType = Cal.DisplayControlTypes.Bools;
        }
        public bool BoolValue {
            get
            {
                return boolControl.BoolValue;
            }
            set
            {
                boolControl.BoolValue = value;
            }
        }


        /// <summary>
        /// IsChecked binds two-way by default, so toggling the returned check box writes back
        /// through BoolValue.
        /// </summary>
        public override object GetVisuals()
        {
            System.Windows.Controls.CheckBox retVal = new System.Windows.Controls.CheckBox();
            retVal.SetBinding(System.Windows.Controls.CheckBox.IsCheckedProperty,
                new System.Windows.Data.Binding("BoolValue") { Source = this }
                );
            return retVal;
        }
    }
}
