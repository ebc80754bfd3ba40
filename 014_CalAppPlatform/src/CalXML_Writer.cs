namespace CalAppPlatform
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// Reads and writes objects as XML files, plain or GZip-compressed; a compressed file is what
    /// the callers save as their protected form, and reading takes either.
    /// </summary>
    public static class CalXML_Writer
    {
        public static object GetSerializedData(Type type, string path)
        {
            return XML_StringToObject(type, GetXmlString(path));
        }

        public static T GetSerializedData<T>(string path)
        {
            return (T)GetSerializedData(typeof(T), path);
        }

        /// <summary>
        /// The text of an XML file, decompressed first when it was written compressed.
        /// </summary>
        public static string GetXmlString(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            if (data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b)
            {
                using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            using (StreamReader reader = new StreamReader(new MemoryStream(data), true))
            {
                return reader.ReadToEnd();
            }
        }

        public static object XML_StringToObject(Type type, string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        public static void WriteXMLString(string path, object data)
        {
            WriteXMLString(new FileInfo(path), data, false);
        }

        public static void WriteXMLString(string path, object data, bool compressed)
        {
            WriteXMLString(new FileInfo(path), data, compressed);
        }

        public static void WriteXMLString(FileInfo file, object data, bool compressed)
        {
            if (compressed)
            {
                WriteCompressedXMLString(file, data);
                return;
            }
            using (StreamWriter writer = new StreamWriter(file.FullName, false, Encoding.UTF8))
            {
                new XmlSerializer(data.GetType()).Serialize(writer, data);
            }
        }

        public static void WriteCompressedXMLString(FileInfo file, object data)
        {
            using (FileStream stream = file.Create())
            using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
            using (StreamWriter writer = new StreamWriter(zip, Encoding.UTF8))
            {
                new XmlSerializer(data.GetType()).Serialize(writer, data);
            }
        }

        /// <summary>
        /// Callback the native engine calls to have one of its encrypted files decrypted. No cipher
        /// is available here, so it answers that it cannot and writes nothing.
        /// </summary>
        public static bool DecryptTo(string sourcePath, string targetPath)
        {
            return false;
        }
    }
}
