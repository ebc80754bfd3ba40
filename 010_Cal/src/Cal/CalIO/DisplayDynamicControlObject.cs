using System;
using System.Linq;



namespace Cal.CalIO 
{
    /// <summary>
    /// Aggregate Control object for MonitorEntity. 
    /// 
    /// Perhaps because of problems with obsolescence between PS5 and PS5.5 when CLR version was where the problems showed up, these transient objects are no 
    /// longer used - The objects fetched from the monitorEntity state machines are the same type and are statefull (I really only hate this because its 
    /// extra work.) But turns out to be an important nuiance. 
    /// 
    /// /// Added in 5.13 we are re-visiting this issue after our PS5.5 MonitorEntity implementation causes the aggregate controlls to be obsolete. 
    /// This is one big problem if the error propagates as an exception beyond the data Layer .  
    /// 
    /// We know that you can wrap this in a try catch but we are approaching it the following way
    /// 
    /// DynamicControlObjectBase - Within UpDate a try catch counted the number of failures. 
    ///                            After a certain number we create a new Control Object and notify the GUI that there is a new coObject which can be queried
    /// 
    /// Issues
    /// 
    /// 1) we need to allow the DLL to update without rebuilding everything, but allow the COMServer with the CalibrationGUI linked in to know when to rebuild. 
    ///    the reason for this is that we can not refresh dynamic elements on the UI without significant effort and this seems the path of lweast resistance
    ///    We thus need to trigger that the DynamicControlObject has been recreated IF a dynamic control object fails 5 consecutive times. 
    /// 2) Do we want to trigger it for other reasons. If we actually find a desynch?
    /// 
    /// Only the name might have been used . Even though this is never a valid condition any more
    /// </summary>
    public class DisplayDynamicControlObject : DynamicControlObjectBase
    {
   
    }
}
