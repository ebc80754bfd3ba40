using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// A user's set of patch colours, read from a patch file: one patch a line as
    /// "name, red, green, blue" in percent; lines whose values are not numbers (headers) are
    /// skipped. Randomized sets keep the patches in a shuffled order.
    /// </summary>
    public class CustomColorDefinitionSet
    {
        public CustomColorDefinitionSet(string patchFilePath, bool randomize)
        {
            FilePath = patchFilePath;
            var patches = new List<IColorDefinition>();
            foreach (var line in File.ReadAllLines(patchFilePath))
            {
                var fields = line.Split(',').Select(field => field.Trim()).ToArray();
                double red, green, blue;
                if (fields.Length >= 4
                    && double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out red)
                    && double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out green)
                    && double.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out blue))
                {
                    patches.Add(new ColorDefinition_RGB(red, green, blue, fields[0]));
                }
            }
            if (randomize)
            {
                var random = new Random();
                patches = patches.OrderBy(patch => random.Next()).ToList();
            }
            DefinitionSet = new ReadOnlyCollection<IColorDefinition>(patches);
        }

        public string FilePath { get; private set; }
        public ReadOnlyCollection<IColorDefinition> DefinitionSet { get; private set; }

        /// <summary>
        /// Round each patch's percent to a whole code value before showing it.
        /// </summary>
        public bool RoundRGB { get; set; } = true;

        /// <summary>
        /// Patch levels follow the current gamma (recomputed when it changes).
        /// </summary>
        public bool DynamicGamma { get; set; }

        public override string ToString()
        {
            return Path.GetFileNameWithoutExtension(FilePath);
        }
    }

    public class XML_CustomColorDefinitionSet
    {
        [XmlAttribute]
        public string FilePath { get; set; }
        [XmlAttribute]
        public bool RoundRGB { get; set; }
        [XmlAttribute]
        public bool DynamicGamma { get; set; }
    }
}
