/*
 * Lists the CSV delimiter choices, numbered from Comma as zero.
 */
using System.Windows;

using Cal.CalIO;

namespace CalMAN_Workflow
{
    public enum CSV_DelimeterOptions
    {
        Comma = 0,
        Tab,
        SemiColon,
        Other
    }
}
