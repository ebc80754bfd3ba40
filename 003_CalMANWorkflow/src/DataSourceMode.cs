/*
 * Declares the data source modes Single, which is zero, Layout and Multiple.
 */
namespace CalMAN_Workflow
{
    public enum DataSourceMode
    {
        Single=0,
        Layout,
        Multiple
    }
}
