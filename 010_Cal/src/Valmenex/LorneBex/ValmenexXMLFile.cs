/*
 * Abstract base holding a loaded XML file's location and a name-to-value map of its nodes. It also
 * turns paths stored inside that file into usable ones.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Valmenex.LorneBex {
    public abstract class ValmenexXMLFile {
        protected FileInfo xmlFileInfo;
        protected Dictionary<string, string> xmlNodes;



        /// <summary>
        /// A relative path is joined to the XML file's own folder, so luts/a.cube stored in
        /// cfg/x.xml resolves to cfg/luts/a.cube. xmlFileInfo must be set first.
        /// </summary>
        protected string ResolvePathFromXML(string storedPath) {
            string output = storedPath;
            if (!Path.IsPathRooted(storedPath)) {
                output = Path.Combine(xmlFileInfo.DirectoryName, storedPath);
            }
            return output;
        }


        /// <summary>
        /// Maintain a dictionary of all the XML Nodes.
        /// </summary>
        public Dictionary<string, string> AllXmlNodes { get { return xmlNodes; } }
    }
}
