/*
 * Raises UpdateVisualsRequest when something asks for its visuals to be refreshed.
 */
using System;

namespace CalMAN_Workflow
{
    public interface IChangeVisualsRequest
    {
        event EventHandler UpdateVisualsRequest;
    }
}
