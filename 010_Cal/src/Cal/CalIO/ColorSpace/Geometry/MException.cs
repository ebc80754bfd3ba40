/*
 * Exception type that passes a caller-supplied message to the base exception.
 */
namespace Cal.CalIO.ColorSpace.Geometry
{
	public class MException : System.Exception
	{
		public MException(string Message)
			: base(Message)
		{
		} // MException Constructor
	}
}
