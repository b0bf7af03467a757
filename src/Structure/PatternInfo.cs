/*
 * Describes the display style of a named pattern: background and text colours as RGB bytes, font
 * name, size and style, height and white space. InfoExists marks whether these values were
 * supplied or filled with defaults. The two-argument constructor sets InfoExists to false and uses
 * grey defaults. The default constructor and the full constructor both set it to true. GetHash and
 * IsMatch compare patterns on different subsets of these values, so two patterns can match without
 * sharing a hash. Each numeric value is a byte, so it must fit in 0–255.
 */
using System;

namespace WelleLia.CubeBrowser.Structure
{
    [Serializable]
    public class PatternInfo
    {
        private string name;
        private string showName;
        private byte redBack;
        private byte greenBack;
        private byte blueBack;
        private byte redText;
        private byte greenText;
        private byte blueText;
        private string fontName;
        private byte fontSize;
        private byte fontStyle;
        private byte height;
        private byte whiteSpace;
        private bool infoExists;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ShowName
        {
            get { return showName; }
            set { showName = value; }
        }

        public byte RedBack
        {
            get { return redBack; }
            set { redBack = value; }
        }

        public byte GreenBack
        {
            get { return greenBack; }
            set { greenBack = value; }
        }

        public byte BlueBack
        {
            get { return blueBack; }
            set { blueBack = value; }
        }

        public byte RedText
        {
            get { return redText; }
            set { redText = value; }
        }

        public byte GreenText
        {
            get { return greenText; }
            set { greenText = value; }
        }

        public byte BlueText
        {
            get { return blueText; }
            set { blueText = value; }
        }

        public string FontName
        {
            get { return fontName; }
            set { fontName = value; }
        }

        public byte FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }

        public byte FontStyle
        {
            get { return fontStyle; }
            set { fontStyle = value; }
        }

        public byte Height
        {
            get { return height; }
            set { height = value; }
        }

        public byte WhiteSpace
        {
            get { return whiteSpace; }
            set { whiteSpace = value; }
        }

        public bool InfoExists
        {
            get { return infoExists; }
            set { infoExists = value; }
        }

        /// <summary>
        /// Leaves every style value at zero and the strings null, yet still reports InfoExists as
        /// true.
        /// </summary>
        public PatternInfo()
        {
            infoExists = true;
        }

        public PatternInfo(string name, string showName, byte redBack, byte greenBack, byte blueBack, byte redText, byte greenText, byte blueText, string fontName, Byte fontSize, Byte fontStyle, Byte height, Byte whiteSpace)
        {
            infoExists = true;
            this.name = name;
            this.showName = showName;
            this.redBack = redBack;
            this.greenBack = greenBack;
            this.blueBack = blueBack;
            this.redText = redText;
            this.greenText = greenText;
            this.blueText = blueText;
            this.fontName = fontName;
            this.fontSize = fontSize;
            this.fontStyle = fontStyle;
            this.height = height;
            this.whiteSpace = whiteSpace;
        }

        /// <summary>
        /// Fallback style for a pattern that has no stored info: grey background 180,180,180, grey
        /// text 150,150,150, 12-point Arial, style 1, height 24.
        /// </summary>
        public PatternInfo(string name, string showName)
        {
            infoExists = false;
            this.name = name;
            this.showName = showName;
            this.redBack = 180;
            this.greenBack = 180;
            this.blueBack = 180;
            this.redText = 150;
            this.greenText = 150;
            this.blueText = 150;
            this.fontName = "Arial";
            this.fontSize = 12;
            this.fontStyle = 1;
            this.height = 24;
            this.whiteSpace = 0;
        }

        /// <summary>
        /// The full constructor forces InfoExists to true, so the flag is copied afterwards. This
        /// keeps a default-styled pattern (InfoExists false) marked as false in its clone.
        /// </summary>
        public PatternInfo Clone()
        {
            return new PatternInfo(Name, ShowName, RedBack, GreenBack, BlueBack, RedText, GreenText, BlueText, FontName, FontSize, FontStyle, Height, WhiteSpace) { InfoExists = InfoExists };
        }

        /// <summary>
        /// Joins ShowName with the background RGB only. For example, "Sales" with 180,180,180 gives
        /// "Sales_180_180_180". Text colour and font are left out, so patterns that differ only in
        /// those share a hash.
        /// </summary>
        public string GetHash()
        {
            return this.ShowName + "_" + this.RedBack + "_" + this.GreenBack + "_" + this.BlueBack;
        }

        /// <summary>
        /// Compares the background colour, text colour, font size and ShowName. Name, FontName,
        /// FontStyle, Height, WhiteSpace and InfoExists are ignored. A null pi throws
        /// NullReferenceException.
        /// </summary>
        public bool IsMatch(PatternInfo pi)
        {
            if (this.RedBack != pi.RedBack || this.GreenBack != pi.GreenBack || this.BlueBack != pi.BlueBack)
                return false;
            if (this.RedText != pi.RedText || this.GreenText != pi.GreenText || this.BlueText != pi.BlueText)
                return false;
            if (this.FontSize != pi.FontSize)
                return false;
            if (this.ShowName != pi.ShowName)
                return false;
            return true;
        }
    }
}
