/*
 * Adds a two-way DocumentXaml attached property that keeps a RichTextBox's document and a XAML
 * string in step. Setting the string rebuilds the document, and editing the document writes its
 * serialized XAML back into the property.
 */
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Text;

namespace CalUI
{
    public class RichTextBoxHelper : DependencyObject
    {
        public static readonly DependencyProperty DocumentXamlProperty = DependencyProperty.RegisterAttached("DocumentXaml", 
            typeof(string), typeof(RichTextBoxHelper), new FrameworkPropertyMetadata {BindsTwoWayByDefault = true, PropertyChangedCallback = docChanged });  
        /// <summary>
        /// Set while the editor writes back its own XAML, so docChanged ignores that change instead
        /// of rebuilding the document being edited.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached("IsUpdating",
            typeof(bool), typeof(RichTextBoxHelper), new PropertyMetadata(false));
        public static string GetDocumentXaml(DependencyObject obj) {
            return (string)obj.GetValue(DocumentXamlProperty);
        }
        public static void SetDocumentXaml(DependencyObject obj, string value)
        {
                obj.SetValue(DocumentXamlProperty, value);
        }
        protected static void docChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            // The property only works on a RichTextBox; the cast throws on any other element.
            RichTextBox richTextBox = (RichTextBox)obj;
            if ((bool)richTextBox.GetValue(IsUpdatingProperty)) {
                return;
            }
            string xaml = GetDocumentXaml(richTextBox);

            var doc = new FlowDocument();
            var range = new TextRange(doc.ContentStart, doc.ContentEnd);
            range.Load(new MemoryStream(Encoding.UTF8.GetBytes(xaml)), DataFormats.Xaml);
            richTextBox.Document = doc;
            range.Changed += (obj2, e2) => {
                // Only the current document writes back; handlers left on documents that have
                // since been replaced do nothing.
                if (richTextBox.Document == doc) {
                    using (MemoryStream stream = new MemoryStream()) {
                        range.Save(stream, DataFormats.Xaml);
                        richTextBox.SetValue(IsUpdatingProperty, true);
                        try {
                            SetDocumentXaml(richTextBox, Encoding.UTF8.GetString(stream.ToArray()));
                        } finally {
                            richTextBox.SetValue(IsUpdatingProperty, false);
                        }
                    }
                }
            };
        }
    }
}
