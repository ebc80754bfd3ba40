/*
 * Declares whether a button's description is static or dynamic.
 */
namespace CalMAN_Workflow
{
    public enum ButtonDescriptionSource
    {
        Static,
        Dynamic
    }
}
