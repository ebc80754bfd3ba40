/*
 * Implements INetworkClient with a list of IP strings that starts empty.
 */
using ClientPlatform;
using System.Collections.Generic;

namespace Network_Null
{
    public class NullNetworkServer : INetworkClient
    {
        public List<string> IP_Strings
        {
            // Returns the live list, so callers can change its entries.
            get { return _IPStrings; }
        }
        private List<string> _IPStrings = new List<string>();
    }
}
