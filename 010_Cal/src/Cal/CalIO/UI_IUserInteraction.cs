using System.Windows.Forms;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// The application's prompt. The program sets Prompt at start; with none set, messages are
	/// dropped and responses are DialogResult.None.
	/// </summary>
	public static class UI_IUserInteraction
	{
		public static IUserInteraction Prompt { get; set; }

		public static void ShowUserMessage(string message, string caption, MessageBoxIcon icon)
		{
			Prompt?.ShowUserMessage(message, caption, icon);
		}

		public static DialogResult GetUserResponse(string message)
		{
			return Prompt == null ? DialogResult.None : Prompt.GetUserResponse(message);
		}

		public static DialogResult GetUserResponse(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return Prompt == null ? DialogResult.None : Prompt.GetUserResponse(message, caption, buttons, icon);
		}
	}
}
