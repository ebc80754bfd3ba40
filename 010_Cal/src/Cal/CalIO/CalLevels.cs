using System;
using System.Collections;
using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// One set of grayscale levels: a mask of code values at a bit depth and range, in a family.
    /// </summary>
    public class CalLevels
    {
        [XmlIgnore]
        public CalLevelsFamily LevelFamily { get; set; }
        int _BitDepth;
        /// <summary>
        /// Bits per code value; the mask always holds one entry per code value at this depth.
        /// </summary>
        [XmlAttribute]
        public int BitDepth
        {
            get { return _BitDepth; }
            set
            {
                _BitDepth = value;
                if (PatternMask != null && PatternMask.Length < (1 << value))
                {
                    PatternMask.Length = 1 << value;
                }
            }
        }
        [XmlAttribute]
        public bool IsVideo { get; set; }
        [XmlIgnore]
        public BitArray PatternMask { get; set; }

        /// <summary>
        /// The mask as the comma-separated code values that are set, e.g. "16,235".
        /// </summary>
        [XmlAttribute("PatternMask")]
        public string PatternMaskString
        {
            get
            {
                if (PatternMask == null)
                {
                    return "";
                }
                return string.Join(",", Enumerable.Range(0, PatternMask.Count).Where(bit => PatternMask[bit]));
            }
            set
            {
                var mask = new BitArray(1 << (BitDepth > 0 ? BitDepth : 8), false);
                foreach (var item in (value ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int bit;
                    if (int.TryParse(item, out bit) && bit >= 0 && bit < mask.Count)
                    {
                        mask[bit] = true;
                    }
                }
                PatternMask = mask;
            }
        }

        public override string ToString()
        {
            return LevelFamily?.Name ?? "";
        }
    }

    /// <summary>
    /// A named family of levels, one CalLevels per bit depth and range.
    /// </summary>
    public class CalLevelsFamily
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Key { get; set; }
        [XmlAttribute]
        public int DisplayID { get; set; }
        [XmlAttribute]
        public bool IsTwoPointBalance { get; set; }
        [XmlAttribute]
        public bool IsClippingRamp { get; set; }

        CalLevels[] _currentLevels = new CalLevels[0];
        [XmlArray]
        public CalLevels[] currentLevels
        {
            get { return _currentLevels; }
            set
            {
                _currentLevels = value ?? new CalLevels[0];
                foreach (var level in _currentLevels)
                {
                    level.LevelFamily = this;
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
