using System.Collections.Generic;

namespace ClientPlatform
{
    /// <summary>
    /// A network client plug-in (Network_Null's NullNetworkServer is the null one).
    /// </summary>
    public interface INetworkClient
    {
        List<string> IP_Strings { get; }
    }
}
