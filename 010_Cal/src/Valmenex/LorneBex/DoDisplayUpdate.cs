/*
 * Defines a display action that, when executed, requests full updates and returns the display's
 * boolean answer.
 */
using CalAppPlatform;

namespace Valmenex.LorneBex {
  public class DoDisplayUpdate : DisplayHardwareAction {

    public DisplayHardwareResponse DisplayResposne { get; private set; }
    public DoDisplayUpdate(DisplayHardwareResponse display) : base(display) {          
    }

    /// <summary>
    /// Internal, so only this assembly can build the action from a CalDisplay.
    /// </summary>
    internal DoDisplayUpdate(CalDisplay display) : base(display) {
    }

    protected override bool DoExecute() {                  
      return theDisplay.DoFullUpdates(true);      
    }


  }
}
