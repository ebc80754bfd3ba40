using System;
using System.IO;
using System.Linq;
using LansaVex;
using WorkstationUI_Model;
using XmlDB;
using Xunit;

namespace CalTests
{
    /// <summary>
    /// What the tray program (016) rests on outside WPF: the built-in sensor's matrix file, the
    /// brand's tray menu and the sensor calibration's levels.
    /// </summary>
    public class Workstation016Tests
    {
        [Fact]
        public void SensorMatrixSavedToItsFileReadsBackValid()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ccfx");
            try
            {
                double[] matrix = Enumerable.Range(1, 15).Select(i => i / 10.0).ToArray();
                new XML_AmsSensor().Write(path, matrix, "BIOS");

                var read = new XML_AmsSensor();
                read.Read(path);
                Assert.Equal(matrix, read.MatrixData);
                Assert.Equal("BIOS", read.Source);
                Assert.True(read.IsValid);

                // A file without a full 3x5 matrix is not valid, so the program falls back to the firmware's.
                new XML_AmsSensor().Write(path, new double[9], "BIOS");
                read.Read(path);
                Assert.False(read.IsValid);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TrayMenuFeaturesFollowTheBrandFileInItsOrder()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ccfx");
            try
            {
                File.WriteAllText(path, "<BrandInfo><MenuItems><Item type=\"About\" /><Item type=\"Restart_For_Discrete_GPU_On\" /><Item type=\"Exit\" /></MenuItems></BrandInfo>");
                WorkstationFeatures.UpdateFromBrandInfoFile(path);
                Assert.Equal(new[] { MonitorMenuItemType.About, MonitorMenuItemType.Restart_For_Discrete_GPU_On, MonitorMenuItemType.Exit }, WorkstationFeatures.MenuItems.ToArray());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SensorCalibrationMeasuresTheRecordVersionsGreyLevels()
        {
            var description = VersionDataPoints.GetCubeLevelsForVersion(DataStructureVersions.Version2Revision0);
            var marked = Enumerable.Range(0, description.LuminanceLevels.PatternMask.Length).Where(i => description.LuminanceLevels.PatternMask[i]);
            Assert.Equal(VersionDataPoints.GetLevelsArrayVerion(DataStructureVersions.Version2Revision0).Select(l => (int)l), marked);
        }
    }
}
