namespace CalAppPlatform
{
    using System.Windows.Forms;

    /// <summary>
    /// Lets background code show a message to the user or ask a question and get the answer.
    /// </summary>
    public interface IUserInteraction
    {
        void ShowUserMessage(string message, string caption = "", MessageBoxIcon boxIcon = MessageBoxIcon.Information);

        DialogResult GetUserResponse(string message, string caption = "", MessageBoxButtons buttonOptions = MessageBoxButtons.OK, MessageBoxIcon boxIcon = MessageBoxIcon.Information);
    }
}
