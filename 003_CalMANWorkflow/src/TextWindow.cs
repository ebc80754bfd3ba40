/*
 * Presents a TEXTAREA child window that holds an RTF document as a byte array. GetXMLData saves
 * the bytes as base64 under RTF_DOCUMENT_BASE64_KEY. RestoreLocalData decodes them both in the
 * constructor and in RestoreChildWindow2, which first runs the base restore. An edit-mode checkbox
 * is enabled only while the parent workflow's design mode is in effect, and Deactivate turns off
 * any edit-mode request.
 */
using System;
using System.Windows;
using System.Xml.Serialization;

using Cal.CalIO;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A data bindable child window holding an RTF document. This allows this window to be saved to any data history page. 
    ///  
    /// </summary>
    public class TextWindow : ChildWindow
    {

		#region Constructor
        /// <summary>
        /// Passes TEXTAREA as the window type, with NOSUBTYPE as its single sub-type and
        /// RunType.END as its single run type.
        /// </summary>
        public TextWindow(ChildWindowBaseVM newContext,
            DataHistoryReportPageBase parent,
            ChildWindowSaved restoreData
            )
            : base(newContext, ChildWindowTypes.TEXTAREA, parent, restoreData, new ChartSubType[] { ChartSubType.NOSUBTYPE }, new RunType[] { 
            RunType.END})
            
        {
            // Ties whether the edit checkbox can be used to
            // ParentWorkflow.DesignMode.EffectiveCheck on the context passed in.
            EditModeProp.SetBinding(CheckBoxProperty.IsBoxEnabledProperty, new Binding("ParentWorkflow.DesignMode.EffectiveCheck") { Source = newContext });
            
            // Adds the edit checkbox to CheckBoxProps so it appears with the window's other
            // checkboxes.
            this.CheckBoxProps.CheckBoxes.Add(this.EditModeProp);

            // Restores the document after the base constructor has run. When restoreData is null
            // this does nothing.
            RestoreLocalData(restoreData);

        }
        #endregion

 

        #region  Data members

        CheckBoxProperty _EditModeProp = new CheckBoxProperty(CheckBoxTypes.TEXT_EDITMODE);

        public CheckBoxProperty EditModeProp
        {
            get
            {
                return _EditModeProp;
            }
        }


        /// <summary>
        /// Starts as an empty array. GetXMLData needs RTF_File to be non-null, because
        /// Convert.ToBase64String throws on null.
        /// </summary>
        byte[] _RTF_File = new byte[0];

        public byte[] RTF_File
        {
            get
            {
                return _RTF_File;
            }
            set
            {
                // Compares array references, not contents. A new array with the same bytes still
                // raises the notification, but assigning the same instance again does not.
                if (value != _RTF_File)
                {
                    _RTF_File = value;
                    OnPropertyChanged("RTF_File");
                }
            }
        }

        #endregion

        #region Restore and Save methods

        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
            RestoreLocalData(restoreData);
        }

        const string DOCUMENT_KEY = "Document";
        const string DOCUMENT_BASE64_KEY = "Document_64";
        const string RTF_DOCUMENT_BASE64_KEY = "RTF_Document_64";

        /// <summary>
        /// Sets InRestore while the restored value is assigned. A null restoreData or a missing key
        /// leaves RTF_File as it was.
        /// </summary>
        private void RestoreLocalData(ChildWindowSaved restoreData)
        {
            InRestore = true;
            ChildWindowSavedProperty newProp;
            if (restoreData != null)
            {
                if (restoreData.Properties.TryFindNode(RTF_DOCUMENT_BASE64_KEY, out newProp))
                {
                    RTF_File = Convert.FromBase64String(newProp.Value);
                }
            }
            InRestore = false;
        }

        /// <summary>
        /// Turns a hex string, with or without dash separators, into bytes two digits at a time, so
        /// "0A-FF" becomes "0AFF" and then the bytes 0x0A and 0xFF. Any exception is caught, so
        /// odd-length input gives an array filled up to the last complete pair, a bad digit leaves
        /// the later bytes at zero, and null input returns null.
        /// </summary>
        public byte[] StringToByteArray(string hex)
        {
            byte[] arr = null;
            try
            {
                hex = hex.Replace("-", "");
                int NumberChars = hex.Length;
                arr = new byte[NumberChars / 2];
                for (int i = 0; i < NumberChars; i += 2)
                {
                    arr[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
                }
            }
            catch
            { }
            return arr; // returns the byte array
        }


        /// <summary>
        /// Adds the document, as base64, to the properties the base class saves.
        /// </summary>
        public override ChildWindowSaved GetXMLData()
        {
            ChildWindowSaved ret = base.GetXMLData();

            string base64 = Convert.ToBase64String(RTF_File);         
            ret.Properties.AddNode(RTF_DOCUMENT_BASE64_KEY, base64);

            return ret;

        }
        #endregion



        #region Event Handling Methods

        //On Deactivate, Disable edit mode
        public override void Deactivate()
        {
            base.Deactivate();

            // Turns off any edit-mode request once the base deactivation has run, so the text is
            // not left in edit mode.
            EditModeProp.IsRequested = false;

        }
        #endregion
    }

}
