/*
 * Extends RichTextBox with an RTF dependency property that takes a stream of RTF content, and each
 * new stream replaces the whole document.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using CalMAN_Workflow;
using System.IO.Compression;

namespace CalUI
{
    public class RichTextBox_RTF : RichTextBox
    {
        public static DependencyProperty RTF_Property = DependencyProperty.Register("RTF", typeof(Stream), typeof(RichTextBox_RTF),
            new PropertyMetadata(ActiveElementPropertyChanged));
        public Stream RTF {
            get { return (Stream)GetValue(RTF_Property); }
            set { SetValue(RTF_Property, value); }
        }
        protected static void ActiveElementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
            if (d is RichTextBox_RTF)
            {
                (d as RichTextBox_RTF).RTF_Doc_Changed(e);
            }
        }
        /// <summary>
        /// Selects all content first so the load replaces it. A null value leaves the content in
        /// place, and a stream that fails to load as RTF clears the text.
        /// </summary>
        protected void RTF_Doc_Changed(DependencyPropertyChangedEventArgs e) {
            SelectAll();
            Stream newData = e.NewValue as Stream;
            if (newData != null)
            {
                try {
                    Selection.Load(newData, DataFormats.Rtf);
                } catch {
                    Selection.Text = "";
                }
            }
        }
    }
}
