using System.IO;
using CalAppPlatform;

namespace Cal.CalIO
{
	public partial class Bootstrapper
	{
		/// <summary>
		/// Writes an auto-calibration log as XML into the logging folder, named by logName.
		/// </summary>
		public static void WriteAutoCalLog(AutoCalLog log, string logName)
		{
			CalXML_Writer.WriteXMLString(Path.Combine(GetSpecialPath(CalMAN_Directories.LoggingDirectory), logName + ".xml"), log.GetSaveData());
		}

		/// <summary>
		/// Writes a cube profile as XML; a bare name goes into the logging folder.
		/// </summary>
		public static void WriteCubeProfile(CubeProfile_XML profile, string profilePath)
		{
			if (!Path.IsPathRooted(profilePath))
			{
				profilePath = Path.Combine(GetSpecialPath(CalMAN_Directories.LoggingDirectory), profilePath);
			}
			if (Path.GetExtension(profilePath) == "")
			{
				profilePath += ".xml";
			}
			CalXML_Writer.WriteXMLString(profilePath, profile);
		}
	}
}
