/*
 * Writes a PdfModel as a PDF file in the report folder and returns the file's path
 * (null when the folder or the file cannot be made).
 */
namespace Core.Utility.PDF
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Core.Utility.Extentions;
    using PdfSharpCore.Drawing;
    using PdfSharpCore.Pdf;

    public static class PdfGenerator
    {
        /// <summary>
        /// Margin and LineHeight are in points. Margin applies at the left edge, at the top of each
        /// page and at the bottom limit that Room checks.
        /// </summary>
        const double Margin = 40;
        const double LineHeight = 18;

        /// <summary>
        /// Gives the full path of the saved file, or null when the report folder is null or any
        /// step throws. A failure is logged, not rethrown. The name gets ReplaceSpecialCharacters
        /// and then ".pdf".
        /// </summary>
        public static async Task<string> GeneratePDFAsync(string filename, PdfModel model)
        {
            try
            {
                var reportFolder = await FileManager.GetSmartRockReportFolderAsync();
                if (reportFolder == null)
                {
                    return null;
                }
                var path = Path.Combine(reportFolder.Path, filename.ReplaceSpecialCharacters() + ".pdf");

                var document = new PdfDocument();
                document.Info.Title = model.Title;
                // The constructor opens the first page. Each call below draws under the one
                // before, so the call order is the order on paper, and new pages are added as
                // needed.
                var writer = new PageWriter(document);
                writer.Text(model.AppName, new XFont("DejaVu Sans", 10));
                writer.Text(model.Title, new XFont("DejaVu Sans", 18, XFontStyle.Bold));
                // A null image stream is skipped, so a model without some of the images still
                // gives a PDF.
                writer.Image(model.ProfileImageStream, 120, 120);
                writer.Rows(model.Description);
                writer.Rows(model.TestResult);
                writer.Image(model.TemperatureImageStream, 500, 300);
                writer.Image(model.MaturityImageStream, 500, 300);
                writer.Image(model.StrengthImageStream, 500, 300);
                document.Save(path);
                return path;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return null;
            }
        }

        class PageWriter
        {
            readonly PdfDocument _document;
            readonly XFont _font = new XFont("DejaVu Sans", 11);
            XGraphics _graphics;
            PdfPage _page;
            /// <summary>
            /// The vertical position in points, measured from the top of the current page, where
            /// the next item starts. NewPage resets it to Margin.
            /// </summary>
            double _y;

            public PageWriter(PdfDocument document)
            {
                _document = document;
                NewPage();
            }

            /// <summary>
            /// Only one XGraphics is open at a time. The previous page's graphics is disposed
            /// before the next page is added.
            /// </summary>
            void NewPage()
            {
                _graphics?.Dispose();
                _page = _document.AddPage();
                _graphics = XGraphics.FromPdfPage(_page);
                _y = Margin;
            }

            /// <summary>
            /// Starts a new page when an item of this height would cross the bottom margin. For
            /// example, on an 842-point page the limit is 802: at _y 780, Room(18) reaches 798 and
            /// stays on the page; at _y 790 it reaches 808 and starts a new page.
            /// </summary>
            void Room(double height)
            {
                if (_y + height > _page.Height.Point - Margin)
                {
                    NewPage();
                }
            }

            public void Text(string text, XFont font)
            {
                // The position advances by the font size plus 8 points and the text is drawn at
                // that baseline. For the 18-point title that is 26 points.
                Room(font.Size + 8);
                _y += font.Size + 8;
                _graphics.DrawString(text ?? string.Empty, font, XBrushes.Black, new XPoint(Margin, _y));
            }

            public void Rows(Dictionary<string, string> rows)
            {
                if (rows == null)
                {
                    return;
                }
                // Half a line of space goes before each block. A null dictionary adds no space at
                // all.
                _y += LineHeight / 2;
                foreach (var row in rows)
                {
                    Room(LineHeight);
                    _y += LineHeight;
                    _graphics.DrawString(row.Key ?? string.Empty, _font, XBrushes.Black, new XPoint(Margin, _y));
                    // Keys sit at the margin and values in a second column 220 points to the
                    // right, one LineHeight per row.
                    _graphics.DrawString(row.Value ?? string.Empty, _font, XBrushes.Black, new XPoint(Margin + 220, _y));
                }
            }

            public void Image(Stream stream, double width, double height)
            {
                if (stream == null)
                {
                    return;
                }
                // The stream is rewound when it can seek, so one that was already read is drawn in
                // full. It is then copied to memory, and the factory makes a fresh MemoryStream
                // over those bytes each time it is called.
                var bytes = new MemoryStream();
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                stream.CopyTo(bytes);
                var image = XImage.FromStream(() => new MemoryStream(bytes.ToArray()));
                // Room reserves a 10-point gap plus the image height. The position then marks the
                // image's top edge, and after drawing it moves past the image's bottom.
                Room(height + 10);
                _y += 10;
                _graphics.DrawImage(image, Margin, _y, width, height);
                _y += height;
            }
        }
    }
}
