/*
 * Base class for one formatted line of receipt text. Row number, content, alignment, double height
 * and bold raise change notifications and are serialized, while the alignment flags, FontSize and
 * IsReadOnly are XML-ignored views. The three flags are computed from Align, and writing true to
 * one sets Align, so they always agree with it. DoubleHeight switches FontSize between 12 and 24.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    public abstract class SimpleText : CashRegisterMessage
    {
        protected SimpleText()
        {
            // Runs after the base constructor has applied attribute defaults, so the line starts
            // at size 12, matching DoubleHeight being false.
            FontSize = 12;
        }

        private int rowNum;
        public int RowNum
        {
            get { return rowNum; }
            set
            {
                if (rowNum == value)
                    return;
                rowNum = value;
                OnPropertyChanged("RowNum");
            }
        }

        private string content;
        public string Content
        {
            get { return content; }
            set
            {
                if (content == value)
                    return;
                content = value;
                OnPropertyChanged("Content");
            }
        }

        private TcuAlign align;
        public TcuAlign Align
        {
            get { return align; }
            set
            {
                if (align == value)
                    return;

                align = value;
                OnPropertyChanged("Align");

                // Each flag assignment raises its own notification, and a flag set to true calls
                // back into this setter, where the equality check ends the recursion. For example,
                // going from Left to Center raises Align, then LeftAlign, CenterAlign and
                // RightAlign, some of them more than once.
                LeftAlign = align == TcuAlign.Left;
                CenterAlign = align == TcuAlign.Center;
                RightAlign = align == TcuAlign.Right;
            }
        }

        private bool doubleHeight;
        public bool DoubleHeight
        {
            get { return doubleHeight; }
            set
            {
                if (doubleHeight == value)
                    return;
                doubleHeight = value;
                // FontSize follows DoubleHeight, but setting FontSize alone does not change
                // DoubleHeight.
                FontSize = doubleHeight ? 24 : 12;
                OnPropertyChanged("DoubleHeight");
            }
        }

        private bool bold;
        public bool Bold
        {
            get { return bold; }
            set
            {
                if (bold == value) 
                    return;
                bold = value;
                OnPropertyChanged("Bold");
            }
        }

        [ComVisible(false)]
        [XmlIgnore]
        public bool LeftAlign
        {
            get { return Align == TcuAlign.Left; }
            set
            {
                // Writing false only raises the notification and keeps Align, so LeftAlign = false
                // on a left-aligned line leaves it left-aligned.
                if (value)
                {
                    Align = TcuAlign.Left;
                    CenterAlign = false;
                    RightAlign = false;
                }
                OnPropertyChanged("LeftAlign");
            }
        }

        [XmlIgnore]
        [ComVisible(false)]
        public bool CenterAlign
        {
            get { return Align == TcuAlign.Center; }
            set
            {
                if (value)
                {
                    Align = TcuAlign.Center;
                    LeftAlign = false;
                    RightAlign = false;
                }
                OnPropertyChanged("CenterAlign");
            }
        }

        [ComVisible(false)]
        [XmlIgnore]
        public bool RightAlign
        {
            get { return Align == TcuAlign.Right; }
            set
            {
                if (value)
                {
                    Align = TcuAlign.Right;
                    LeftAlign = false;
                    CenterAlign = false;
                }
                OnPropertyChanged("RightAlign");
            }
        }

        [ComVisible(false)]
        [XmlIgnore]
        public int FontSize
        {
            get { return fontSize; }
            set
            {
                // There is no equality check here, so every assignment raises PropertyChanged and
                // sets Changed, including the one made in the constructor.
                fontSize = value; 
                OnPropertyChanged("FontSize");
            }
        }

        private int fontSize;
        private bool isReadOnly;

        [XmlIgnore]
        [ComVisible(false)]
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                // Like FontSize, this raises PropertyChanged on every assignment.
                isReadOnly = value; 
                OnPropertyChanged("IsReadOnly");
            }
        }
    }
}
