using System.IO;
using System.Xml.Serialization;

namespace XmlDB
{
    /// <summary>
    /// The built-in sensor's 3x5 correction matrix as kept in IntSensor.ccfx, with where it came from.
    /// </summary>
    [XmlRoot("AmsSensor")]
    public class XML_AmsSensor
    {
        public double[] MatrixData { get; set; }

        public string Source { get; set; }

        /// <summary>True when the file held a full 3x5 matrix.</summary>
        [XmlIgnore]
        public bool IsValid
        {
            get { return MatrixData != null && MatrixData.Length == 15; }
        }

        public void Read(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                XML_AmsSensor read = (XML_AmsSensor)new XmlSerializer(typeof(XML_AmsSensor)).Deserialize(stream);
                MatrixData = read.MatrixData;
                Source = read.Source;
            }
        }

        public void Write(string path, double[] matrix, string source)
        {
            MatrixData = matrix;
            Source = source;
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(XML_AmsSensor)).Serialize(stream, this);
            }
        }
    }
}
