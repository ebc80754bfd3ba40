/*
 * Declares the two button kinds, image and text, with ImageButton equal to zero.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public enum ButtonTypes
    {
        ImageButton = 0,
        TextButton,
    }
}
