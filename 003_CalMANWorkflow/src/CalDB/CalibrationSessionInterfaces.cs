using System.Collections.ObjectModel;
using System.Drawing;
using Cal.CalIO;

namespace Cal.CalDB
{
    /// <summary>
    /// A display of a workstation: its make, position in the wall and connection.
    /// </summary>
    public interface IDisplays
    {
        string Name { get; }
        string Manufacturer { get; set; }
        string Model { get; set; }
        string Serial { get; set; }
        string Notes { get; set; }
        string ConnectXML { get; set; }
        int Row { get; set; }
        int Col { get; set; }
        DisplayAuxData AuxData { get; }
        bool SaveChanges();
    }

    /// <summary>
    /// A workstation: a wall of displays with its calibration targets.
    /// </summary>
    public interface IWorkstation
    {
        string Name { get; set; }
        string Description { get; set; }
        ReadOnlyCollection<IDisplays> Displays { get; }
        IDisplays SelectedDisplay { get; set; }
        string CalibrationTarget { get; set; }
        int Rows { get; }
        int Cols { get; }
        WorkstationAuxData AuxData { get; }
        IDisplays AddDisplay(string manufacturer, string model, string serial, string notes, int col, int row);
        bool RemoveDisplay(IDisplays oldDisplay);
        bool SaveChanges();
    }

    /// <summary>
    /// The company that calibrates: name, address, contacts and logo.
    /// </summary>
    public interface IIdentity
    {
        string Name { get; set; }
        IAddress Address { get; }
        string URL { get; set; }
        string Email { get; set; }
        string Notes { get; set; }
        Image Logo { get; set; }
        bool SaveChanges();
        bool CancelChanges();
    }

    public interface IAddress
    {
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string Zip { get; set; }
        string Country { get; set; }
        string Phone1 { get; set; }
        string Phone2 { get; set; }
        IAddress ToTemporaryAddress();
    }

    /// <summary>
    /// What a display keeps beside its record.
    /// </summary>
    public class DisplayAuxData
    {
        public string ConnectionXML { get; set; }
    }

    /// <summary>
    /// What a workstation keeps beside its record: the targets its displays are calibrated to.
    /// </summary>
    public class WorkstationAuxData
    {
        public FullColorspaceTargets Targets { get; set; }
    }
}
