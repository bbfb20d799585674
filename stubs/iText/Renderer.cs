// Part of the iText 7 replacement: lays a Document's elements out in order on A4 pages and writes
// them through PDFsharp: texts with their fonts and sizes, images (with their links), cell
// backgrounds and borders. Lines wrap at word breaks; a row or line that does not fit starts a page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace iText.Layout
{
    internal class Renderer
    {
        private const double PageWidth = 595.28, PageHeight = 841.89;
        private readonly Document document;
        private readonly PdfSharp.Pdf.PdfDocument pdf = new PdfSharp.Pdf.PdfDocument();
        private PdfPage page;
        private XGraphics gfx;
        private double y;

        /// <summary>One laid-out line: its height and what it draws at a given top-left corner.</summary>
        private class Box
        {
            public double Height;
            public Action<double, double> Draw;
        }

        public Renderer(Document document)
        {
            this.document = document;
        }

        private double Top => document.Margins[0];
        private double Bottom => PageHeight - document.Margins[2];
        private double Left => document.Margins[3];
        private double Width => PageWidth - document.Margins[1] - document.Margins[3];

        public void Save(string path)
        {
            NewPage();
            foreach (var element in document.Elements)
            {
                if (element is AreaBreak)
                    NewPage();
                else if (element is Table table)
                    foreach (var row in LayoutTable(table, Width))
                        Place(row);
                else if (element is Paragraph paragraph)
                    foreach (var line in LayoutParagraph(paragraph, Width, null))
                        Place(line);
            }
            gfx.Dispose();
            using (var stream = File.Create(path))
                pdf.Save(stream);
        }

        private void NewPage()
        {
            gfx?.Dispose();
            page = pdf.AddPage();
            page.Width = XUnit.FromPoint(PageWidth);
            page.Height = XUnit.FromPoint(PageHeight);
            gfx = XGraphics.FromPdfPage(page);
            y = Top;
        }

        private void Place(Box box)
        {
            // A box is never split here. A table row or a paragraph line that does not fit moves
            // whole to a new page, and one taller than a page is drawn running past the bottom
            // margin. iText instead splits cell content across pages.
            if (y + box.Height > Bottom && y > Top)
                NewPage();
            box.Draw(Left, y);
            y += box.Height;
        }

        private static XColor ToXColor(Color color)
        {
            return color == null ? XColors.Black : XColor.FromArgb(color.R, color.G, color.B);
        }

        private XImage LoadImage(Image image)
        {
            return XImage.FromStream(new MemoryStream(image.Data.Bytes));
        }

        private List<Box> LayoutParagraph(Paragraph paragraph, double width, Color color)
        {
            var lines = new List<Box>();
            double inner = width - paragraph.PaddingLeft;
            var runs = new List<(string text, XFont font, double x)>();
            double lineWidth = 0, lineSize = 0;

            void Flush(double fallbackSize)
            {
                double size = lineSize > 0 ? lineSize : fallbackSize;
                double height = paragraph.FixedLeading ?? paragraph.MultipliedLeading * size;
                // Only CENTER shifts the line here. JUSTIFIED is drawn left-aligned, without the
                // extra word spacing iText adds.
                double offset = paragraph.Alignment == TextAlignment.CENTER ? (inner - lineWidth) / 2 : 0;
                var placed = runs.ToList();
                var brush = new XSolidBrush(ToXColor(color));
                lines.Add(new Box
                {
                    Height = height,
                    Draw = (x, top) =>
                    {
                        foreach (var run in placed)
                            gfx.DrawString(run.text, run.font, brush, x + paragraph.PaddingLeft + offset + run.x, top + (height - run.font.Height) / 2, XStringFormats.TopLeft);
                    }
                });
                runs.Clear();
                lineWidth = lineSize = 0;
            }

            foreach (var child in paragraph.Children)
            {
                if (child is Text text)
                {
                    double size = text.FontSize ?? 12;
                    XFont font = MakeFont(text.Font, size, text.Content);
                    string[] parts = text.Content.Split('\n');
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (i > 0)
                            Flush(size);
                        if (font == null)
                            continue;
                        foreach (var word in SplitWords(parts[i]))
                        {
                            double w = gfx.MeasureString(word, font).Width;
                            if (lineWidth + w > inner && lineWidth > 0 && word.Trim().Length > 0)
                                Flush(size);
                            if (lineWidth == 0 && word.Trim().Length == 0)
                                continue;
                            runs.Add((word, font, lineWidth));
                            lineWidth += w;
                            lineSize = Math.Max(lineSize, size);
                        }
                    }
                }
                else if (child is Image image)
                {
                    if (runs.Count > 0)
                        Flush(lineSize);
                    lines.Add(LayoutImage(image, inner, paragraph.PaddingLeft));
                }
            }
            if (runs.Count > 0 || lines.Count == 0)
                Flush(12);
            lines[0].Height += paragraph.MarginTop;
            var first = lines[0].Draw;
            lines[0].Draw = (x, top) => first(x, top + paragraph.MarginTop);
            lines[lines.Count - 1].Height += paragraph.MarginBottom;
            return lines;
        }

        private static IEnumerable<string> SplitWords(string text)
        {
            int start = 0;
            for (int i = 1; i <= text.Length; i++)
                if (i == text.Length || (text[i] == ' ' && text[i - 1] != ' '))
                {
                    yield return text.Substring(start, i - start);
                    start = i;
                }
        }

        /// <summary>A whitespace-only text needs no font; any other text without one takes the first font made.</summary>
        private static XFont MakeFont(PdfFont font, double size, string content)
        {
            if (font == null && content.Trim().Length == 0)
                return null;
            if (font == null && !BytesFontResolver.HasFonts)
                throw new InvalidOperationException("No font was made for the text \"" + content + "\".");
            // A text with no font takes the first font registered with BytesFontResolver, and the
            // code throws when none was registered. iText instead falls back to its standard
            // Helvetica.
            return new XFont(font?.FaceName ?? "default", size);
        }

        private Box LayoutImage(Image image, double width, double indent)
        {
            XImage img = LoadImage(image);
            double w = image.Width ?? img.PointWidth;
            if (image.AutoScale || w > width)
                w = Math.Min(width, image.AutoScale ? width : w);
            double h = img.PointHeight * w / img.PointWidth;
            if (h > Bottom - Top)
            {
                w *= (Bottom - Top) / h;
                h = Bottom - Top;
            }
            double offset = image.Alignment == HorizontalAlignment.CENTER ? (width - w) / 2 : 0;
            return new Box
            {
                Height = h,
                Draw = (x, top) =>
                {
                    gfx.DrawImage(img, x + indent + offset, top, w, h);
                    if (image.Action?.Uri != null)
                        page.AddWebLink(new PdfRectangle(new XRect(x + indent + offset, PageHeight - top - h, w, h)), image.Action.Uri);
                }
            };
        }

        private List<Box> LayoutCell(Cell cell, double width)
        {
            var boxes = new List<Box>();
            double inner = width - cell.PaddingLeft - cell.PaddingRight;
            foreach (var child in cell.Children)
            {
                if (child is Paragraph p)
                    boxes.AddRange(LayoutParagraph(p, inner, cell.FontColor));
                else if (child is Image image)
                    boxes.Add(LayoutImage(image, inner, 0));
                else if (child is Table t)
                    boxes.AddRange(LayoutTable(t, inner));
            }
            return boxes;
        }

        /// <summary>One box per row: cells are placed over free columns left to right, row by row.</summary>
        private List<Box> LayoutTable(Table table, double width)
        {
            int columns = table.Percents.Length;
            double[] colWidths = table.Percents.Select(p => width * p / 100).ToArray();
            var occupied = new List<bool[]>();
            var placed = new List<(Cell cell, int row, int col, List<Box> content, double height)>();
            int row = 0, col = 0;
            foreach (var cell in table.Cells)
            {
                while (true)
                {
                    while (occupied.Count <= row) occupied.Add(new bool[columns]);
                    if (col >= columns) { row++; col = 0; continue; }
                    if (!occupied[row][col]) break;
                    col++;
                }
                int span = Math.Min(cell.Colspan, columns - col);
                for (int r = row; r < row + cell.Rowspan; r++)
                {
                    while (occupied.Count <= r) occupied.Add(new bool[columns]);
                    for (int c = col; c < col + span; c++) occupied[r][c] = true;
                }
                double cellWidth = colWidths.Skip(col).Take(span).Sum();
                var content = LayoutCell(cell, cellWidth);
                // The 4 is the fixed 2-point top and bottom padding, which this stub offers no way
                // to change.
                double height = content.Sum(b => b.Height) + 4;
                if (cell.MaxHeight.HasValue) height = Math.Min(height, cell.MaxHeight.Value);
                if (cell.Height.HasValue) height = Math.Max(height, cell.Height.Value);
                placed.Add((cell, row, col, content, height));
                col += span;
            }
            int rows = occupied.Count;
            var heights = new double[rows];
            foreach (var p in placed.Where(p => p.cell.Rowspan == 1))
                heights[p.row] = Math.Max(heights[p.row], p.height);
            foreach (var p in placed.Where(p => p.cell.Rowspan > 1))
            {
                int last = Math.Min(rows, p.row + p.cell.Rowspan) - 1;
                double spanned = heights.Skip(p.row).Take(last - p.row + 1).Sum();
                if (spanned < p.height) heights[last] += p.height - spanned;
            }
            var boxes = new List<Box>();
            for (int r = 0; r < rows; r++)
            {
                int current = r;
                boxes.Add(new Box
                {
                    Height = heights[r],
                    Draw = (x, top) =>
                    {
                        foreach (var p in placed.Where(p => p.row == current))
                        {
                            double cx = x + colWidths.Take(p.col).Sum();
                            double cw = colWidths.Skip(p.col).Take(Math.Min(p.cell.Colspan, columns - p.col)).Sum();
                            double ch = heights.Skip(p.row).Take(p.cell.Rowspan).Sum();
                            DrawCell(p.cell, p.content, cx, top, cw, ch);
                        }
                    }
                });
            }
            return boxes;
        }

        private void DrawCell(Cell cell, List<Box> content, double x, double top, double width, double height)
        {
            if (cell.BackgroundColor != null)
                gfx.DrawRectangle(new XSolidBrush(ToXColor(cell.BackgroundColor)), x, top, width, height);
            double used = content.Sum(b => b.Height);
            double cy = top + 2;
            if (cell.VerticalAlignment == VerticalAlignment.MIDDLE) cy = top + Math.Max(2, (height - used) / 2);
            else if (cell.VerticalAlignment == VerticalAlignment.BOTTOM) cy = top + Math.Max(2, height - used - 2);
            foreach (var box in content)
            {
                box.Draw(x + cell.PaddingLeft, cy);
                cy += box.Height;
            }
            void Line(Border border, double x1, double y1, double x2, double y2)
            {
                if (border != null)
                    gfx.DrawLine(new XPen(XColors.Black, border.Width), x1, y1, x2, y2);
            }
            Line(cell.Top, x, top, x + width, top);
            Line(cell.Bottom, x, top + height, x + width, top + height);
            Line(cell.Left, x, top, x, top + height);
            Line(cell.Right, x + width, top, x + width, top + height);
        }
    }
}
