/*
 * Maps XML with a root carrying Key, Name and Version attributes and repeated Connection elements.
 * The elements become read-only Connection records, looked up by their Key through a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    [XmlRoot("root")]
    public class ConnectionRoot
    {
        private ConnectionXML[] connectionField;
        [XmlAttribute]
        public string Key;
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Version;
        public ConnectionRoot()
        {
            // Starts empty so Connections yields an empty dictionary when no elements have been
            // set.
            connectionField = new ConnectionXML[0];
        }
        [XmlElement("Connection")]
        public ConnectionXML[] ConnectionXML
        {
            get
            {
                return this.connectionField;
            }
            set
            {
                this.connectionField = value;
            }
        }
        [XmlIgnore]
        public Dictionary<string, Connection> Connections
        {
            get
            {
                // Builds a new dictionary on each read, so changes made to it are not kept. Two
                // elements with the same Key, or an element with no Key, make Add throw.
                var dict = new Dictionary<string, Connection>();
                Connection curConn;
                foreach(var con in connectionField)
                {
                    curConn = new Connection(con);
                    dict.Add(curConn.Key, curConn);
                }
                return dict;
            }
        }
    }

    public class Connection
    {
        public readonly string Key;
        public readonly string URI;
        public readonly string User;
        public readonly string Password;
        /// <summary>
        /// Copies the four attributes into readonly fields that cannot change after construction.
        /// </summary>
        public Connection(ConnectionXML data)
        {
            Key = data.Key;
            URI = data.URI;
            User = data.User;
            Password = data.Password;
        }
    }
    public class ConnectionXML
    {
        [XmlAttribute]
        public string Key;
        [XmlAttribute]
        public string URI;
        [XmlAttribute]
        public string User;
        [XmlAttribute]
        public string Password;        
    }
}
