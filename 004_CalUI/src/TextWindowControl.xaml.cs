using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The RTF document of a text window (the data context). It can be edited while the window's
    /// edit mode is in effect; leaving edit mode stores the document back in the window.
    /// </summary>
    public partial class TextWindowControl : UserControl
    {
        private TextWindow window;

        public TextWindowControl()
        {
            InitializeComponent();
        }

        private void UpdateDataContext(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (window != null)
            {
                window.PropertyChanged -= Window_PropertyChanged;
                window.EditModeProp.PropertyChanged -= EditMode_PropertyChanged;
            }
            window = DataContext as TextWindow;
            if (window != null)
            {
                window.PropertyChanged += Window_PropertyChanged;
                window.EditModeProp.PropertyChanged += EditMode_PropertyChanged;
                Document.RTF = new MemoryStream(window.RTF_File);
                Document.IsReadOnly = !window.EditModeProp.EffectiveCheck;
            }
        }

        private void Window_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RTF_File")
                Document.RTF = new MemoryStream(window.RTF_File);
        }

        private void EditMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "EffectiveCheck")
                return;
            if (!Document.IsReadOnly && !window.EditModeProp.EffectiveCheck)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    new TextRange(Document.Document.ContentStart, Document.Document.ContentEnd).Save(stream, DataFormats.Rtf);
                    window.RTF_File = stream.ToArray();
                }
            }
            Document.IsReadOnly = !window.EditModeProp.EffectiveCheck;
        }
    }
}
