/*
 * Holds one workflow image in three forms kept in step: raw bytes, a UI-toolkit object from
 * UI_Provider, and a System.Drawing Image from ImageByteConverter. Whichever form is assigned,
 * SetImage converts it to bytes, rebuilds the other two forms from those bytes, then raises change
 * notices for all three. Images are saved to and restored from XML_WorkflowImage; non-resource
 * images carry Base64 data and resource images carry none. Equality and hashing use UniqueID only.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Cal.CalIO;
using Cal.CalDB;
using System.Drawing;

namespace CalMAN_Workflow
{
    public class WorkflowImage : INotifyPropertyChanged
    {
        /// <summary>
        /// The name of the WorkflowImage
        /// </summary>
        string _Name;
        /// <summary>
        /// The serialized Bitmap data
        /// </summary>
        byte[] _CurrentImageData;
        /// <summary>
        /// The native object Bitmap data
        /// </summary>
        object _NativeImage;
        /// <summary>
        /// The native Bitmap
        /// </summary>
        Image _CurrentFormsImage;
        /// <summary>
        /// Set only by the typed constructor for a non-USER_DEFINED type; it decides whether
        /// GetSaveData writes image bytes.
        /// </summary>
        private bool ImageIsResource;
        public WorkflowImageTypes ImageType { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Creates a user-defined image that has no name or data yet.
        /// </summary>
        public WorkflowImage(string uniqueID)
        {
            UniqueID = uniqueID;
            ImageType = WorkflowImageTypes.USER_DEFINED;
        }
        
        public WorkflowImage(WorkflowImageTypes imageType, string name, string uniqueID, byte[] imageData)
        {
            // Writes the field directly, which skips the Name setter's IsSystemImage check and its
            // change notice.
            _Name = name;
            ImageType = imageType;
            // Null data leaves all three forms unset, because the setter acts only when the value
            // differs from the current null.
            CurrentImageData = imageData;
            UniqueID = uniqueID;
            if (imageType != WorkflowImageTypes.USER_DEFINED)
            {
                ImageIsResource = true;
            }
        }

        public WorkflowImage(XML_WorkflowImage restoreData)
        {
            Name = restoreData.Name;
            try
            {
                //Throws ArugumentExceptions if these image data is from old(ish) builds
                ImageType = (WorkflowImageTypes)Enum.Parse(typeof(WorkflowImageTypes), restoreData.ImageType);
            }
            catch
            {
                // A missing or unknown type name makes Enum.Parse throw, and the image is then
                // treated as user-defined.
                ImageType = WorkflowImageTypes.USER_DEFINED;
            }

            // System images take their type name as UniqueID, so restored images of the same type
            // compare equal. User images keep their saved ID, or get a new GUID when none was
            // saved.
            if (ImageType != WorkflowImageTypes.USER_DEFINED)
            {
                UniqueID = ImageType.ToString();
            }
            else if (!string.IsNullOrEmpty(restoreData.UniqueID))
            {
                //Use serialized UID if any is availible.
                UniqueID = restoreData.UniqueID;
            }
            else
            {
                UniqueID = Guid.NewGuid().ToString();
            }
            
            // Base64 is the format GetSaveData writes; hex is read only when IsBase64 is false and
            // data is present. When neither applies, the image stays empty, which is the case for
            // resource images saved without bytes.
            if (restoreData.IsBase64)
            {
                CurrentImageData = Convert.FromBase64String(restoreData.HexEncodedBinary);
            }
            else if (restoreData.HexEncodedBinary != null)
            {
                //this is only called on reading old data.
                CurrentImageData = StringToByteArray(restoreData.HexEncodedBinary);
            }
        }

        /// <summary>
        /// The compression scheme is always recorded as PNG. Resource images leave IsBase64 false
        /// and no data, and are identified by their type.
        /// </summary>
        public XML_WorkflowImage GetSaveData()
        {
            XML_WorkflowImage retVal = new XML_WorkflowImage();
            retVal.CompressionScheme = ImageCompressionScheme.PNG;
            retVal.Name = Name;

            if (!ImageIsResource)
            {
                retVal.IsBase64 = true;
                retVal.HexEncodedBinary = SerializeImage();
            }

            retVal.UniqueID = UniqueID;
            retVal.ImageIsResource = ImageIsResource;
            retVal.ImageType = ImageType.ToString();
            return retVal;
        }

        /// <summary>
        /// The bytes come from converting NativeImage back through UI_Provider, not from
        /// _CurrentImageData. With no native image the result is an empty string.
        /// </summary>
        private string SerializeImage()
        {
            var nativeImage = NativeImage;
            if (nativeImage != null)
            {
                var converted = UI_Provider.ConvertUI_ImageToBytes(nativeImage);
                return Convert.ToBase64String(converted);
            }
            return "";
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte: "0AFF" gives 0x0A, 0xFF. The length must be
        /// even, or the last Substring(i, 2) throws.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// The name of the WorkflowImage
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Renames of system images are ignored without any notice.
                if (!IsSystemImage && _Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }


        /// <summary>
        /// The serialized Bitmap data
        /// </summary>
        public byte[] CurrentImageData
        {
            get
            {
                return _CurrentImageData;
            }
            set
            {
                // Compares array references, so a new array with the same content still rebuilds
                // all three forms.
                if (_CurrentImageData != value)
                {
                    SetImage(value);
                }
            }
        }
        /// <summary>
        /// The native object Bitmap data
        /// </summary>
        public object NativeImage
        {
            get
            {
                return _NativeImage;
            }
            set
            {
                // The stored native object becomes the result of ConvertToUI_Image on the
                // converted bytes, which need not be the object that was assigned.
                if (_NativeImage != value)
                {
                    SetImage(UI_Provider.ConvertUI_ImageToBytes(value));
                }
            }
        }

        /// <summary>
        /// The bytes are stored first because both other forms are built from them. Notices fire
        /// only after all three forms are set, so listeners see a consistent image.
        /// </summary>
        private void SetImage(byte[] rawData)
        {
            _CurrentImageData = rawData;
            _CurrentFormsImage = ImageByteConverter.GetImageEX(_CurrentImageData);
            _NativeImage = UI_Provider.ConvertToUI_Image(_CurrentImageData);
            OnPropertyChanged("CurrentImageData");
            OnPropertyChanged("CurrentFormsImage");
            OnPropertyChanged("NativeImage");
        }

        /// <summary>
        /// The native Bitmap
        /// </summary>
        public Image CurrentFormsImage
        {
            get
            {
                return _CurrentFormsImage;
            }
            set
            {
                if (value != _CurrentFormsImage)
                {
                    SetImage(ImageByteConverter.GetBytes(value));
                }
            }
        }

        public string UniqueID { get; private set; }

        public bool IsSystemImage
        {
            get
            {
                return ImageType != WorkflowImageTypes.USER_DEFINED;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var eve = PropertyChanged;
            if (eve != null) eve(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Compares UniqueID only; name and pixel data are ignored. The object casts keep the null
        /// tests from recursing into this operator.
        /// </summary>
        public static bool operator ==(WorkflowImage lhImage, WorkflowImage rhImage)
        {
            if((object)lhImage == null || (object)rhImage == null)
            {
                return (object)lhImage == (object)rhImage;
            }
            return lhImage.UniqueID == rhImage.UniqueID;
        }
        public static bool operator !=(WorkflowImage lhImage, WorkflowImage rhImage)
        {
            return !(lhImage == rhImage);
        }

        public override bool Equals(object obj)
        {
            // An argument that is not a WorkflowImage becomes null and so compares unequal.
            var objAsImage = obj as WorkflowImage;
            return this == objAsImage;
        }

        public override int GetHashCode()
        {
            return UniqueID.GetHashCode();
        }
    }
}
