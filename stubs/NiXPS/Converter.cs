// Stands in for NiXPS.Converter, the commercial XPS-to-PDF converter CalUI's report export calls.
// A renderer: this stand-in converts nothing and says so, so "save as PDF" reports its error.
using System;
using System.IO;

namespace NiXPS
{
    public static class Converter
    {
        public static void Initialize(string licenseKey)
        {
        }

        public static void XpsToPdf(Stream xpsStream, Stream pdfStream)
        {
            throw new NotSupportedException("The XPS to PDF converter (NiXPS) is not available.");
        }
    }
}
