/*
 * Declares a class whose internal constructor accepts a context manager and a configuration
 * manager but stores neither.
 */
using CalAppPlatform;
using System.Windows.Threading;
using System.IO.Ports;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    public class HardwareManager
    {
        internal HardwareManager(ContextManager contextManager, ConfigurationManager configManager)
        { }
    }
}
