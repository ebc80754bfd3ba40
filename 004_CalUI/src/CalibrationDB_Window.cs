using System;
using System.Windows;
using System.Windows.Controls;
using CalMAN_Workflow;

namespace CalUI
{
    public enum CalibrationDB_Window_Mode
    {
        StartSession,
        SaveSession,
        FindSession,
        IdentityMode,
        CalibratorMode,
        ClientMode,
        LocationMode,
        WorkstationMode,
        DisplayMode,
    }

    public enum CalibrationDB_Control_State
    {
        View,
        Edit,
        New,
    }

    public enum CalibrationDB_Result_Message
    {
        DB_NoMessage,
    }

    /// <summary>
    /// What the calibration database window is opened for: the mode, the edit state, a message to
    /// show, and the record being edited.
    /// </summary>
    public class CalibrationModeChangeEventArgs : EventArgs
    {
        public CalibrationModeChangeEventArgs(CalibrationDB_Window_Mode mode)
            : this(mode, CalibrationDB_Control_State.View, CalibrationDB_Result_Message.DB_NoMessage)
        {
        }

        public CalibrationModeChangeEventArgs(CalibrationDB_Window_Mode mode, CalibrationDB_Control_State state, CalibrationDB_Result_Message message)
        {
            Mode = mode;
            State = state;
            Message = message;
        }

        public CalibrationDB_Window_Mode Mode { get; private set; }
        public CalibrationDB_Control_State State { get; private set; }
        public CalibrationDB_Result_Message Message { get; private set; }
        public object TargetStateObj { get; set; }
        public bool IsWorkstationArray { get; set; }
    }

    /// <summary>
    /// The calibration database window, created once by the main view model and shown modally for
    /// each request; IsOpen tells whether it is showing. Closing only hides it, so it can be shown
    /// again.
    /// </summary>
    public class CalibrationDB_Window : Window
    {
        private readonly TextBlock modeText = new TextBlock();

        public CalibrationDB_Window()
        {
            Title = "Calibration";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = modeText;
        }

        public CalAppContext MainAppContext { get; set; }

        public bool IsOpen { get; private set; }

        public CalibrationModeChangeEventArgs CurrentRequest { get; private set; }

        public bool? ShowDialog(CalibrationModeChangeEventArgs request)
        {
            CurrentRequest = request;
            DataContext = request.TargetStateObj ?? MainAppContext;
            modeText.Text = request.Mode + " " + request.State;
            IsOpen = true;
            try
            {
                return ShowDialog();
            }
            finally
            {
                IsOpen = false;
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }
    }

    /// <summary>
    /// A database record (identity, calibrator, client, location, workstation, display) opened for
    /// editing in the calibration database window.
    /// </summary>
    public class EditableRecord
    {
        public EditableRecord(object record)
        {
            Record = record;
        }

        public object Record { get; private set; }
    }

    public class EditableIdentity : EditableRecord { public EditableIdentity(object record) : base(record) { } }
    public class EditableCalibrator : EditableRecord { public EditableCalibrator(object record) : base(record) { } }
    public class EditableClient : EditableRecord { public EditableClient(object record) : base(record) { } }
    public class EditableClientLocation : EditableRecord { public EditableClientLocation(object record) : base(record) { } }
    public class EditableWorkstation : EditableRecord { public EditableWorkstation(object record) : base(record) { } }
    public class EditableDisplay : EditableRecord { public EditableDisplay(object record) : base(record) { } }
}
