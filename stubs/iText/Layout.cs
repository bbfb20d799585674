// Replacement for iText 7's layout (iText.Layout.*): the document, tables, cells, paragraphs, texts,
// images, borders and alignments the add-in calls, with fluent setters returning their own type.
// The document keeps its elements in order and writes them on Close (see Renderer.cs).
using System.Collections.Generic;
using System.Linq;
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Action;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;

namespace iText.Layout
{
    public class Document
    {
        private readonly PdfDocument pdf;
        internal readonly List<object> Elements = new List<object>();
        internal float[] Margins = { 36, 36, 36, 36 };

        public Document(PdfDocument pdf)
        {
            this.pdf = pdf;
        }

        /// <summary>Top, right, bottom, left, in points.</summary>
        public void SetMargins(float topMargin, float rightMargin, float bottomMargin, float leftMargin)
        {
            Margins = new[] { topMargin, rightMargin, bottomMargin, leftMargin };
        }

        public Document Add(IBlockElement element)
        {
            Elements.Add(element);
            return this;
        }

        public Document Add(AreaBreak areaBreak)
        {
            Elements.Add(areaBreak);
            return this;
        }

        /// <summary>Lays the elements out on A4 pages and writes the file.</summary>
        public void Close()
        {
            // Nothing is laid out until Close, and the file is written only here, unlike iText,
            // which by default lays elements out as they are added.
            new Renderer(this).Save(pdf.Writer.Path);
        }
    }
}

namespace iText.Layout.Properties
{
    /// <summary>
    /// Only LEFT and CENTER exist here, while iText's enum also has RIGHT.
    /// </summary>
    public enum HorizontalAlignment
    {
        LEFT,
        CENTER
    }

    public enum VerticalAlignment
    {
        TOP,
        MIDDLE,
        BOTTOM
    }

    /// <summary>
    /// iText's enum also has RIGHT and JUSTIFIED_ALL, which this stub lacks; JUSTIFIED is accepted
    /// here, but Renderer draws it left-aligned.
    /// </summary>
    public enum TextAlignment
    {
        LEFT,
        CENTER,
        JUSTIFIED
    }

    public class UnitValue
    {
        internal float Value { get; }

        private UnitValue(float value)
        {
            Value = value;
        }

        /// <summary>Column widths as percentages of the table's width, scaled to add up to 100.</summary>
        public static UnitValue[] CreatePercentArray(float[] columnWidths)
        {
            float sum = columnWidths.Sum();
            return columnWidths.Select(w => new UnitValue(w * 100 / sum)).ToArray();
        }
    }
}

namespace iText.Layout.Borders
{
    public abstract class Border
    {
        /// <summary>No line.</summary>
        public static readonly Border NO_BORDER = null;

        internal float Width { get; }

        protected Border(float width)
        {
            Width = width;
        }
    }

    public class SolidBorder : Border
    {
        public SolidBorder(float width) : base(width)
        {
        }
    }
}

namespace iText.Layout.Element
{
    public interface IBlockElement
    {
    }

    public class AreaBreak
    {
    }

    public class Text
    {
        internal string Content { get; }
        internal PdfFont Font { get; private set; }
        internal float? FontSize { get; private set; }

        public Text(string text)
        {
            Content = text ?? "";
        }

        public Text SetFont(PdfFont font)
        {
            Font = font;
            return this;
        }

        public Text SetFontSize(float fontSize)
        {
            FontSize = fontSize;
            return this;
        }

        /// <summary>
        /// The alignment is ignored and not stored, whereas iText records it as a property of the
        /// element.
        /// </summary>
        public Text SetHorizontalAlignment(HorizontalAlignment horizontalAlignment)
        {
            return this;
        }
    }

    public class Image
    {
        internal ImageData Data { get; }
        internal bool AutoScale { get; private set; }
        internal float? Width { get; private set; }
        internal PdfAction Action { get; private set; }
        internal HorizontalAlignment Alignment { get; private set; }

        public Image(ImageData img)
        {
            Data = img;
        }

        public Image SetAutoScale(bool autoScale)
        {
            AutoScale = autoScale;
            return this;
        }

        public Image SetAction(PdfAction action)
        {
            Action = action;
            return this;
        }

        public Image SetWidth(float width)
        {
            Width = width;
            return this;
        }

        public Image SetHorizontalAlignment(HorizontalAlignment horizontalAlignment)
        {
            Alignment = horizontalAlignment;
            return this;
        }
    }

    /// <summary>Texts and images laid out in lines.</summary>
    public class Paragraph : IBlockElement
    {
        internal readonly List<object> Children = new List<object>();
        internal float? FixedLeading { get; private set; }
        /// <summary>
        /// The default multiplied leading is 1.2 here, whereas an iText paragraph defaults to 1.35.
        /// </summary>
        internal float MultipliedLeading { get; private set; } = 1.2f;
        internal TextAlignment Alignment { get; private set; }
        internal float MarginTop { get; private set; } = 4;
        internal float MarginBottom { get; private set; } = 4;
        internal float PaddingLeft { get; private set; }

        public Paragraph()
        {
        }

        public Paragraph(Text text)
        {
            Children.Add(text);
        }

        public Paragraph Add(Text text)
        {
            Children.Add(text);
            return this;
        }

        public Paragraph Add(Image image)
        {
            if (image != null)
                Children.Add(image);
            return this;
        }

        public Paragraph SetFixedLeading(float leading)
        {
            FixedLeading = leading;
            return this;
        }

        public Paragraph SetMultipliedLeading(float leading)
        {
            FixedLeading = null;
            MultipliedLeading = leading;
            return this;
        }

        public Paragraph SetTextAlignment(TextAlignment alignment)
        {
            Alignment = alignment;
            return this;
        }

        public Paragraph SetMarginBottom(float value)
        {
            MarginBottom = value;
            return this;
        }

        public Paragraph SetMarginTop(float value)
        {
            MarginTop = value;
            return this;
        }

        public Paragraph SetPaddingLeft(float value)
        {
            PaddingLeft = value;
            return this;
        }
    }

    public class Cell
    {
        internal readonly List<object> Children = new List<object>();
        internal int Rowspan { get; }
        internal int Colspan { get; }
        internal Border Top, Right, Bottom, Left;
        /// <summary>
        /// Only left and right padding can be set here, and Renderer keeps top and bottom at a
        /// fixed 2 points, unlike iText's Cell, where all four sides are settable.
        /// </summary>
        internal float PaddingLeft { get; private set; } = 2;
        internal float PaddingRight { get; private set; } = 2;
        internal float? Height { get; private set; }
        internal float? MaxHeight { get; private set; }
        internal VerticalAlignment VerticalAlignment { get; private set; }
        internal Color FontColor { get; private set; }
        internal Color BackgroundColor { get; private set; }

        public Cell() : this(1, 1)
        {
        }

        public Cell(int rowspan, int colspan)
        {
            Rowspan = rowspan;
            Colspan = colspan;
            Top = Right = Bottom = Left = new SolidBorder(0.5f);
        }

        public Cell Add(IBlockElement element)
        {
            if (element != null)
                Children.Add(element);
            return this;
        }

        public Cell Add(Image element)
        {
            if (element != null)
                Children.Add(element);
            return this;
        }

        public Cell SetBorder(Border border)
        {
            Top = Right = Bottom = Left = border;
            return this;
        }

        public Cell SetBorderTop(Border border)
        {
            Top = border;
            return this;
        }

        public Cell SetBorderBottom(Border border)
        {
            Bottom = border;
            return this;
        }

        public Cell SetBorderRight(Border border)
        {
            Right = border;
            return this;
        }

        public Cell SetPaddingLeft(float value)
        {
            PaddingLeft = value;
            return this;
        }

        public Cell SetPaddingRight(float value)
        {
            PaddingRight = value;
            return this;
        }

        public Cell SetHeight(float height)
        {
            Height = height;
            return this;
        }

        public Cell SetMaxHeight(float maxHeight)
        {
            MaxHeight = maxHeight;
            return this;
        }

        public Cell SetVerticalAlignment(VerticalAlignment alignment)
        {
            VerticalAlignment = alignment;
            return this;
        }

        public Cell SetFontColor(Color color)
        {
            FontColor = color;
            return this;
        }

        public Cell SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }
    }

    /// <summary>Cells placed row by row over the columns, honouring their row and column spans.</summary>
    public class Table : IBlockElement
    {
        internal float[] Percents { get; }
        internal readonly List<Cell> Cells = new List<Cell>();

        public Table(UnitValue[] columnWidths)
        {
            Percents = columnWidths.Select(w => w.Value).ToArray();
        }

        /// <summary>
        /// This does nothing here: a table always fills the width it is laid out in, whereas iText
        /// sets the table's width to 100 percent.
        /// </summary>
        public Table UseAllAvailableWidth()
        {
            return this;
        }

        public Table AddCell(Cell cell)
        {
            Cells.Add(cell);
            return this;
        }
    }
}
