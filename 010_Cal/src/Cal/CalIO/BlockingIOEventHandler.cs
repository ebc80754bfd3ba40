namespace Cal.CalIO
{
	public delegate void BlockingIOEventHandler(object sender, BlockingIOEventArg e);
}
