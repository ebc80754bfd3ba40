/*
 * Declares the formats of help content: none, plain string, RTF or flow document.
 */
using System;

namespace CalMAN_Workflow
{
    public enum HelpContentType
    {
        None = 0,
        String,
        RTF,
        FlowDoc
    }
}
