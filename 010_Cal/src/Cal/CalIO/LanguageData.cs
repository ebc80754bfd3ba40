/*
 * Models a language resource file with text resources, error messages keyed by integer, and data
 * name pairs. Each set is serialized as an XML array but held in a dictionary. The array getters
 * read the dictionary values, and the setters merge entries into the dictionary, with later
 * duplicates replacing earlier ones. Copy gives an independent deep copy. MergeValue pulls updated
 * values from another language into keys this one already has. SortDicts rebuilds the dictionaries
 * in key order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    [XmlRoot("CalMANLanguage")]
    public class LanguageXML
    {
        [XmlAttribute]
        public string LanuageName { get; set; }

        [XmlAttribute]
        public string LanguageCulture { get; set; }

        [XmlArray]
        [XmlArrayItem("TextResource")]
        public TextResource[] TextResources
        {
            // Builds a new array on each read, so changing that array does not change the
            // dictionary.
            get {return ResourceDict.Values.ToArray(); }
            set
            {
                // A null array is ignored. Entries are added or replaced by Key, so setting never
                // removes keys that already exist.
                if (value != null)
                {
                    foreach (TextResource res in value)
                    {
                        if (ResourceDict.ContainsKey(res.Key))
                        {
                            ResourceDict[res.Key] = res;
                        }
                        else
                        {
                            ResourceDict.Add(res.Key, res);
                        }
                    }
                }
            }
        }
        [XmlIgnore]
        public Dictionary<string, TextResource> ResourceDict { get; private set; }

        [XmlArray]
        [XmlArrayItem("Error")]
        public ErrorResource[] ErrorResources
        {
            // Follows the same merge-by-key rule as TextResources, keyed by the integer error
            // value.
            get { return ErrorDict.Values.ToArray(); }
            set
            {
                if (value != null)
                {
                    foreach (ErrorResource res in value)
                    {
                        if (ErrorDict.ContainsKey(res.Key))
                        {
                            ErrorDict[res.Key] = res;
                        }
                        else
                        {
                            ErrorDict.Add(res.Key, res);
                        }
                    }
                }
            }
        }
        [XmlIgnore]
        public Dictionary<int, ErrorResource> ErrorDict { get; private set; }

        [XmlArray]
        [XmlArrayItem("NamePair")]
        public TextResource[] DataNames
        {
            get { return DataNamesDict.Values.ToArray(); }
            set
            {
                if (value != null)
                {
                    foreach (TextResource res in value)
                    {
                        if (DataNamesDict.ContainsKey(res.Key))
                        {
                            DataNamesDict[res.Key] = res;
                        }
                        else
                        {
                            DataNamesDict.Add(res.Key, res);
                        }
                    }
                }
            }
        }
        [XmlIgnore]
        public Dictionary<string, TextResource> DataNamesDict { get; private set; }

        public LanguageXML()
        {
            // The array setters write into these dictionaries, so the dictionaries are created
            // here before any setter can run.
            ResourceDict = new Dictionary<string, TextResource>();
            ErrorDict = new Dictionary<int, ErrorResource>();
            DataNamesDict = new Dictionary<string, TextResource>();
        }

        public LanguageXML Copy()
        {
            var other = new LanguageXML();
            other.LanuageName = LanuageName;
            other.LanguageCulture = LanguageCulture;
            // Every entry goes through its resource's Copy, so the copy shares no resource objects
            // with this instance. DontOverwrite is not copied and starts as false.
            foreach(var pair in ResourceDict)
            {
                var tmp = pair.Value.Copy();
                other.ResourceDict.Add(tmp.Key, tmp);
            }
            foreach (var pair in ErrorDict)
            {
                var tmp = pair.Value.Copy();
                other.ErrorDict.Add(tmp.Key, tmp);
            }
            foreach (var pair in DataNamesDict)
            {
                var tmp = pair.Value.Copy();
                other.DataNamesDict.Add(tmp.Key, tmp);
            }
            return other;
        }

        public int MergeValue(LanguageXML langUpdate)
        {
            var diff = 0;
            if (langUpdate != null)
            {
                // Keys are snapshotted with ToList because assigning to the dictionary while
                // enumerating its live Keys collection would throw.
                foreach (string key in ResourceDict.Keys.ToList())
                {
                    if (langUpdate.ResourceDict.ContainsKey(key))
                    {
                        // Only keys this instance already has are considered, and keys found only
                        // in the update are never added. A matching entry replaces the current
                        // one, storing the update's own object, unless that entry has
                        // DontOverwrite set. Example: the current dictionary has A and B, and the
                        // update has A and C with DontOverwrite false. A is replaced, B is kept
                        // and counted, C is ignored, and the result is 1.
                        if (!langUpdate.ResourceDict[key].DontOverwrite)
                        {
                            ResourceDict[key] = langUpdate.ResourceDict[key];
                        }
                    }
                    else
                    {
                        // Counts keys of this instance that the update lacks, summed over all
                        // three dictionaries. A null update returns 0.
                        ++diff;
                    }
                }

                foreach (int key in ErrorDict.Keys.ToList())
                {
                    if (langUpdate.ErrorDict.ContainsKey(key))
                    {
                        if (!langUpdate.ErrorDict[key].DontOverwrite)
                        {
                            ErrorDict[key] = langUpdate.ErrorDict[key];
                        }
                    }
                    else
                    {
                        ++diff;
                    }
                }

                foreach (var key in DataNamesDict.Keys.ToList())
                {
                    if (langUpdate.DataNamesDict.ContainsKey(key))
                    {
                        if (!langUpdate.DataNamesDict[key].DontOverwrite)
                        {
                            DataNamesDict[key] = langUpdate.DataNamesDict[key];
                        }
                    }
                    else
                    {
                        ++diff;
                    }
                }
            }
            return diff;
        }

        public void SortDicts()
        {
            // Each dictionary is rebuilt by inserting entries in ascending key order under the
            // default comparer. The array getters then enumerate these new dictionaries.
            var sortedDict = from entry in ResourceDict orderby entry.Key ascending select entry;
            ResourceDict = sortedDict.ToDictionary(v => v.Key, v => v.Value);

            var sortedDict2 = from entry in ErrorDict orderby entry.Key ascending select entry;
            ErrorDict = sortedDict2.ToDictionary(v => v.Key, v => v.Value);

            var sortedDict3 = from entry in DataNamesDict orderby entry.Key ascending select entry;
            DataNamesDict = sortedDict3.ToDictionary(v => v.Key, v => v.Value);
        }
    }

    public class TextResource
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public string Notes { get; set; }

        /// <summary>
        /// XmlIgnore keeps this flag out of XML, so it is only set in code.
        /// </summary>
        [XmlAttribute]
        [XmlIgnore]
        public bool DontOverwrite { get; set; } = false;
         
        public TextResource Copy()
        {
            // DontOverwrite is left out, so copies start with false.
            return new TextResource { Key = Key, Value = Value, Notes = Notes };
        }
    }

    public class ErrorResource
    {
        /// <summary>
        /// The integer Key is stored in the XML attribute "Value", and the message text (the Value
        /// property) in the attribute "Name".
        /// </summary>
        [XmlAttribute("Value")]
        public int Key { get; set; }

        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlAttribute("Name")]
        public string Value { get; set; }

        [XmlAttribute]
        public string Notes { get; set; }

        /// <summary>
        /// Unlike TextResource's flag, this one is read from and written to XML as an attribute.
        /// </summary>
        [XmlAttribute]
        public bool DontOverwrite { get; set; } = false;

        public ErrorResource Copy()
        {
            // DontOverwrite is left out, so copies start with false.
            return new ErrorResource { Key = Key, ID = ID, Value = Value, Notes = Notes };
        }
    }
}
