/*
 * Abstract help-content base that turns serialized help data into RTF bytes and can turn them back
 * into serializable data. The constructor picks the source by content type: plain text is escaped
 * into RTF, RTF comes from a file or embedded Base64, and FlowDoc loads nothing. Whatever the
 * source, ContentType ends as RTF, which is the only type GetHelpSaveData accepts. RTF_File and
 * IsReadOnly raise PropertyChanged when they change.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public abstract class HelpContentBase : IHelpContent, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public HelpContentBase(HelpContent_ElementBase_XML xmlData)
        {
            switch (xmlData.ContentType)
            {
                case HelpContentType.String:
                    if (!string.IsNullOrEmpty(xmlData.StringContent))
                    {
                        // Plain strings are converted to RTF markup before being stored.
                        this.RTF_File = PlainTextToRTF(xmlData.StringContent);
                    }
                    break;
                case HelpContentType.RTF:
                    this.RTF_File = LoadFromRTF(xmlData);
                    break;
                // FlowDoc content leaves RTF_File as its initial empty array.
                case HelpContentType.FlowDoc:
                    break;
            }

            ContentType = HelpContentType.RTF;
        }

        private static byte[] PlainTextToRTF(string text)
        {
            StringBuilder sb = new StringBuilder(@"{\rtf1\ansi ");
            foreach (char c in text.Replace("\r\n", "\n"))
            {
                if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                else if (c == '\n') sb.Append(@"\par ");
                else if (c > 127) sb.Append(@"\u").Append((int)(short)c).Append('?');
                else sb.Append(c);
            }
            sb.Append('}');
            // ASCII encoding is lossless here because every non-ASCII character was already
            // escaped.
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// A file path takes precedence over embedded data; if the path is set but the file does
        /// not exist, the result is empty and RTF_Data is not tried. Returns an empty array when
        /// neither is set.
        /// </summary>
        private static byte[] LoadFromRTF(HelpContent_ElementBase_XML data) 
        {
            byte[] returnRTF = new byte[0];
            
            if (!string.IsNullOrEmpty(data.RTF_FilePath))
            {
                FileInfo oFile = new FileInfo(data.RTF_FilePath);

                if (oFile.Exists)
                {
                    using (FileStream RTFStream = new FileStream(oFile.FullName, FileMode.Open, FileAccess.Read))
                    {
                        BinaryReader brReader = new BinaryReader(RTFStream);
                        returnRTF = new MemoryStream(brReader.ReadBytes((int)oFile.Length)).ToArray();
                        brReader.Close();
                        RTFStream.Close();
                    }
                }
            }
            else if (!string.IsNullOrEmpty(data.RTF_Data))
            {
                // Throws FormatException if RTF_Data is not valid Base64.
                returnRTF = Convert.FromBase64String(data.RTF_Data);
            }

            return returnRTF;
        }

        /// <summary>
        /// Always saves the content embedded as Base64 in RTF_Data, never as a file path, so a
        /// loaded file's bytes are carried in the saved data.
        /// </summary>
        public virtual HelpContent_ElementBase_XML GetHelpSaveData() 
        {
            HelpContent_ElementBase_XML returnData = new HelpContent_ElementBase_XML();

            switch (this.ContentType)
            {
                case HelpContentType.RTF:
                    returnData.ContentType = HelpContentType.RTF;
                    returnData.RTF_Data = Convert.ToBase64String(this.RTF_File);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("ContentType","Only RTF data is supported for saving");
            }

            return returnData; 
        }

        public HelpContentType ContentType { get; protected set; }

        private byte[] _RTF_File = new byte[0];
        /// <summary>
        /// The getter never returns null, substituting an empty array.
        /// </summary>
        public byte[] RTF_File 
        {
            get 
            {
                if (this._RTF_File != null)
                {
                    return this._RTF_File;
                }
                else
                {    
                    return new byte[0];
                }
            }
            set 
            {
                // Comparison is by reference, so assigning a new array with identical bytes still
                // raises RTF_File.
                if (value != this._RTF_File)
                {
                    this._RTF_File = value;
                    OnPropertyChanged("RTF_File");
                }
            }
        }

        /// <summary>
        /// Content starts read-only until a caller sets this to false.
        /// </summary>
        private bool _IsReadOnly = true;
        public bool IsReadOnly 
        {
            get { return this._IsReadOnly; }
            set
            {
                if (this._IsReadOnly != value)
                {
                    this._IsReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first so an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        ~HelpContentBase()
        {
        }
    }


    
}
