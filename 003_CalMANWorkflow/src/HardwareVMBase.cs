/*
 * Abstract view-model base that holds the hardware target a child window talks to and switches it
 * between the application-wide hardware and the child window's own context. The target starts as
 * the global hardware with Global scope, and each change to contextscope routes the new target
 * through HardwareTargetSwitch. Serial-port lists are fetched from the configuration manager on
 * every read, so UpdateComPorts only has to raise change notifications for bindings to pick up new
 * ports.
 */
using System;
using System.Collections.Generic;

using Cal.CalIO;

namespace CalMAN_Workflow
{
    public abstract class HardwareVMBase : ViewModelBase
    {
        private static Dictionary<string, int> StaticCommPortsWithAuto = new Dictionary<string, int>();
        private static Dictionary<string, int> StaticCommPortsNoAuto = new Dictionary<string, int>();

        private IHardwareConsumer hardwareTarget;

        private ContextScopes _contextscope;
        public HardwareVMBase(ChildWindowBaseVM childWindowVM) : base(childWindowVM) 
        {
            _contextscope = ContextScopes.Global;
            hardwareTarget = childWindowContext.TheAppContext.GlobalHardware;
        }

        public void UpdateComPorts()
        {

            this.OnPropertyChange("CommPortsWithAuto");
            this.OnPropertyChange("CommPortsNoAuto");
        }

        public IHardwareConsumer HardwareTarget
        {
            get { return hardwareTarget; }
        }

        public Dictionary<String, int> CommPortsWithAuto
        {
            get { return childWindowContext.TheConfigurationManager.SerialPorts(true); }
        }

        public Dictionary<String, int> CommPortsNoAuto
        {
            get { return childWindowContext.TheConfigurationManager.SerialPorts(false); }
        }

		/// <summary>
		/// Setting the same scope again does nothing; any non-Global scope selects the child's
		/// calibration context.
		/// </summary>
		public virtual ContextScopes contextscope
		{
			get
			{
				return _contextscope;
			}
			set
			{
				if (_contextscope != value)
				{
					_contextscope = value;

					switch (value)
					{
						case ContextScopes.Global:
							HardwareTargetSwitch(this.hardwareTarget, childWindowContext.TheAppContext.GlobalHardware);
							break;

						default:
							// The explicit cast requires the child context to implement
							// IHardwareConsumer, otherwise it throws.
							HardwareTargetSwitch(this.hardwareTarget, (IHardwareConsumer)childWindowContext.ChildCalContext);
							break;
					}

					if (hardwareTarget == null)
					{
						throw new ArgumentNullException("IHardwareConsumer object was null");
					}
					OnPropertyChange("ContextScopes");
				}
			}
		}

		
		public virtual IHardwareConsumer GlobalHardware
		{
			get
			{
				return childWindowContext.TheAppContext.GlobalHardware;
			}
		}
		/// <summary>
		/// Receives the outgoing target as well, so an override can detach from it before the new
		/// one is stored.
		/// </summary>
		protected virtual void HardwareTargetSwitch(IHardwareConsumer oldHardwareTarget, IHardwareConsumer newHardwareTarget)
		{
			this.hardwareTarget = newHardwareTarget;
			OnPropertyChange("HardwareTarget");
		}
	}
}
