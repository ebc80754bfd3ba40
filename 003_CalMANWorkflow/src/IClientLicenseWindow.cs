/*
 * Describes a client license window that can be shown.
 */
namespace CalMAN_Workflow
{
    public interface IClientLicenseWindow
    {
        void Show();
    }
}
