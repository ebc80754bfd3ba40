using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Source of colour matching function data
    /// </summary>
    public static class Apple_CMF
    {
        /// <summary>
        /// name of embedded resource containing secure CMF
        /// </summary>
        private const string ResFile = "Cal.CalIO.Resources.945B1704E12C.hco";

        /// <summary>
        /// Id of the key to use to decrypt the resource data
        /// </summary>
        private const string SecureKeyId = "945B1704E12C";

        /// <summary>
        /// has data table been loaded successfully
        /// </summary>
        private static bool _loadedData = false;

        /// <summary>
        /// the colour matching function data
        /// </summary>
        private static StandardColorMatchingFunction _Apple_Color_Match;

        /// <summary>
        /// return the colour matching function data 
        /// </summary>
        public static StandardColorMatchingFunction Apple_Color_Match
        {
            get
            {
                if (!_loadedData)
                {
                    try
                    {
                        //get the raw encrypted data
                        byte[] encrypteddata = GetResourceData(ResFile);

                        //decrypt the data
                        byte[] rawdata = Bootstrapper.Instance.Loader.DecryptData(SecureKeyId, encrypteddata);

                        List<SpectrumXYZ> xyz = new List<SpectrumXYZ>();
                        // Each row is 32 bytes: wavelength, then x, y and z, as four doubles. For
                        // example, 320 bytes give 10 rows. If the length is not a multiple of 32,
                        // the last read runs past the end and throws, so the whole table becomes
                        // null.
                        for (int i = 0; i < rawdata.Length; i += 4 * sizeof(double))
                        {
                            // BitConverter reads in the machine's byte order, so the stored
                            // doubles must match it.
                            double nm = BitConverter.ToDouble(rawdata, i);
                            double x = BitConverter.ToDouble(rawdata, i + sizeof(double));
                            double y = BitConverter.ToDouble(rawdata, i + 2 * sizeof(double));
                            double z = BitConverter.ToDouble(rawdata, i + 3 * sizeof(double));
                            SpectrumXYZ s = new SpectrumXYZ(nm, x, y, z);
                            xyz.Add(s);
                        }

                        // Readers get a read-only view, so callers cannot change the cached rows.
                        _Apple_Color_Match = new StandardColorMatchingFunction(new ReadOnlyCollection<SpectrumXYZ>(xyz));
                    }
                    catch (Exception ex)
                    {
                        AppLogger.WriteExceptionMessage(ex);
                        _Apple_Color_Match = null;
                    }
                    // Set even after a failure, so a failed load is not retried: later calls
                    // return null without logging again.
                    _loadedData = true;
                }
                return _Apple_Color_Match;
            }
        }

        /// <summary>
        /// retrieves the contents of the embedded resource
        /// </summary>
        /// <param name="name">name of embedded resource</param>
        /// <returns>resource contents</returns>
        private static byte[] GetResourceData(string name)
        {
            // If the resource name is not found, the stream is null and the reader constructor
            // throws. That exception is caught by the caller's try, which leaves the table null.
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                using (BinaryReader br = new BinaryReader(resource))
                {
                    // Reads the whole resource in one call.
                    return br.ReadBytes((int)resource.Length);
                }
            }
        }
    }
}
