// Stand-in for iText 7 (itext7: iText.Kernel, iText.Layout, iText.IO), which is not served here.
// It holds only the members UserTrainingService.DownloadTrainingPdfAsync calls: building a PDF of
// full-width page images, reopening it with owner-password protection and drawing a watermark.
// The PDF work is handed on to PdfSharpCore.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf.Security;
using SharpDocument = PdfSharpCore.Pdf.PdfDocument;
using SharpPage = PdfSharpCore.Pdf.PdfPage;

namespace iText.Kernel.Geom
{
    public class Rectangle
    {
        private readonly float _width;
        private readonly float _height;
        public Rectangle(float width, float height) { _width = width; _height = height; }
        public float GetWidth() => _width;
        public float GetHeight() => _height;
    }

    public class PageSize : Rectangle
    {
        public static readonly PageSize A4 = new(595f, 842f);
        public PageSize(float width, float height) : base(width, height) { }
    }
}

namespace iText.Kernel.Colors
{
    public class Color
    {
        internal XColor Value { get; init; }
    }

    public class DeviceRgb : Color
    {
        public DeviceRgb(int r, int g, int b) { Value = XColor.FromArgb(r, g, b); }
    }
}

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        internal string Family { get; init; } = "Liberation Sans";
    }

    public static class PdfFontFactory
    {
        // Helvetica is drawn with a metric-compatible system font.
        public static PdfFont CreateFont(string fontProgram) => new();
    }
}

namespace iText.Kernel.Pdf.Extgstate
{
    public class PdfExtGState
    {
        internal float FillOpacity { get; private set; } = 1f;
        public PdfExtGState SetFillOpacity(float opacity) { FillOpacity = opacity; return this; }
    }
}

namespace iText.Kernel.Pdf
{
    public static class EncryptionConstants
    {
        public const int ALLOW_PRINTING = 4 | 2048;
        public const int ENCRYPTION_AES_256 = 3;
    }

    public class WriterProperties
    {
        internal string? UserPassword { get; private set; }
        internal string? OwnerPassword { get; private set; }
        internal int Permissions { get; private set; }

        /// <summary>
        /// The encryption algorithm argument is ignored. Close applies PdfSharpCore's 128-bit
        /// encryption, whereas iText given ENCRYPTION_AES_256 encrypts with 256-bit AES.
        /// </summary>
        public WriterProperties SetStandardEncryption(byte[]? userPassword, byte[]? ownerPassword, int permissions, int encryptionAlgorithm)
        {
            UserPassword = userPassword is null ? null : System.Text.Encoding.UTF8.GetString(userPassword);
            OwnerPassword = ownerPassword is null ? null : System.Text.Encoding.UTF8.GetString(ownerPassword);
            Permissions = permissions;
            return this;
        }
    }

    public class PdfWriter : IDisposable
    {
        internal Stream Output { get; }
        internal WriterProperties? Properties { get; }
        public PdfWriter(Stream output) { Output = output; }
        public PdfWriter(Stream output, WriterProperties properties) { Output = output; Properties = properties; }
        public void Dispose() { }
    }

    public class PdfReader : IDisposable
    {
        internal Stream Input { get; }
        public PdfReader(Stream input) { Input = input; }
        public void Dispose() { }
    }

    public class PdfPage
    {
        internal SharpPage Page { get; }
        internal PdfPage(SharpPage page) { Page = page; }
        public iText.Kernel.Geom.Rectangle GetPageSize() => new((float)Page.Width.Point, (float)Page.Height.Point);
    }

    public class PdfDocument : IDisposable
    {
        internal SharpDocument Document { get; }
        private readonly PdfWriter _writer;
        private bool _closed;

        public PdfDocument(PdfWriter writer)
        {
            _writer = writer;
            Document = new SharpDocument();
        }

        public PdfDocument(PdfReader reader, PdfWriter writer)
        {
            _writer = writer;
            Document = PdfSharpCore.Pdf.IO.PdfReader.Open(reader.Input, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Modify);
        }

        public int GetNumberOfPages() => Document.PageCount;
        public PdfPage GetPage(int pageNumber) => new(Document.Pages[pageNumber - 1]);

        public void Close()
        {
            if (_closed) return;
            _closed = true;
            var properties = _writer.Properties;
            if (properties?.OwnerPassword is not null)
            {
                var security = Document.SecuritySettings;
                security.DocumentSecurityLevel = PdfDocumentSecurityLevel.Encrypted128Bit;
                security.OwnerPassword = properties.OwnerPassword;
                if (properties.UserPassword is not null) security.UserPassword = properties.UserPassword;
                // Only the printing bits are read, and every other permission is denied whatever
                // bits were passed. iText, by contrast, grants each permission whose bit is set.
                var print = (properties.Permissions & EncryptionConstants.ALLOW_PRINTING) != 0;
                security.PermitPrint = print;
                security.PermitFullQualityPrint = print;
                security.PermitModifyDocument = false;
                security.PermitExtractContent = false;
                security.PermitAnnotations = false;
                security.PermitFormsFill = false;
                security.PermitAssembleDocument = false;
                security.PermitAccessibilityExtractContent = false;
            }
            // The output stream is left open, unlike iText, where closing the document closes the
            // writer's stream by default.
            Document.Save(_writer.Output, false);
        }

        public void Dispose() => Close();
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    using iText.Kernel.Colors;
    using iText.Kernel.Font;
    using iText.Kernel.Pdf.Extgstate;

    public class PdfCanvas
    {
        private readonly SharpPage _page;
        private XGraphics? _graphics;
        private float _opacity = 1f;
        private Color? _fill;
        private PdfFont? _font;
        private float _fontSize = 12f;
        private (double A, double B, double C, double D, double E, double F) _matrix = (1, 0, 0, 1, 0, 0);

        public PdfCanvas(iText.Kernel.Pdf.PdfPage page) { _page = page.Page; }

        public PdfCanvas SaveState() { _graphics ??= XGraphics.FromPdfPage(_page, XGraphicsPdfPageOptions.Append); return this; }
        public PdfCanvas SetExtGState(PdfExtGState state) { _opacity = state.FillOpacity; return this; }
        public PdfCanvas SetFillColor(Color color) { _fill = color; return this; }
        public PdfCanvas BeginText() => this;
        public PdfCanvas SetFontAndSize(PdfFont font, float size) { _font = font; _fontSize = size; return this; }
        public PdfCanvas SetTextMatrix(float a, float b, float c, float d, float x, float y) { _matrix = (a, b, c, d, x, y); return this; }

        public PdfCanvas ShowText(string text)
        {
            var graphics = _graphics ??= XGraphics.FromPdfPage(_page, XGraphicsPdfPageOptions.Append);
            var color = _fill?.Value ?? XColors.Black;
            var brush = new XSolidBrush(XColor.FromArgb((int)(_opacity * 255), color.R, color.G, color.B));
            var font = new XFont(_font?.Family ?? "Liberation Sans", _fontSize);
            var state = graphics.Save();
            // PDF text space has its origin at the bottom left; XGraphics at the top left.
            graphics.TranslateTransform(_matrix.E, _page.Height.Point - _matrix.F);
            // Only the translation and the rotation taken from a and b are used. Any scaling or
            // skew in the text matrix is dropped, though iText would apply it.
            graphics.RotateTransform(-Math.Atan2(_matrix.B, _matrix.A) * 180 / Math.PI);
            graphics.DrawString(text, font, brush, 0, 0);
            graphics.Restore(state);
            return this;
        }

        public PdfCanvas EndText() => this;
        public PdfCanvas RestoreState() { _graphics?.Dispose(); _graphics = null; return this; }
    }
}

namespace iText.IO.Image
{
    public class ImageData
    {
        internal byte[] Bytes { get; init; } = [];
    }

    public static class ImageDataFactory
    {
        public static ImageData Create(byte[] bytes) => new() { Bytes = bytes };
    }
}

namespace iText.Layout.Properties
{
    public enum AreaBreakType { NEXT_AREA, NEXT_PAGE, LAST_PAGE }
}

namespace iText.Layout.Element
{
    public interface IBlockElement { }

    public class Image : IBlockElement
    {
        internal iText.IO.Image.ImageData Data { get; }
        internal float? Width { get; private set; }
        internal float? Height { get; private set; }
        public Image(iText.IO.Image.ImageData data) { Data = data; }
        public Image SetWidth(float width) { Width = width; return this; }
        public Image SetHeight(float height) { Height = height; return this; }
    }

    public class AreaBreak : IBlockElement
    {
        public AreaBreak(iText.Layout.Properties.AreaBreakType type) { }
    }
}

namespace iText.Layout
{
    using iText.Layout.Element;

    public class Document
    {
        private readonly iText.Kernel.Pdf.PdfDocument _pdf;
        private readonly iText.Kernel.Geom.PageSize _pageSize;
        private SharpPage? _page;
        private double _y;

        public Document(iText.Kernel.Pdf.PdfDocument pdf, iText.Kernel.Geom.PageSize pageSize)
        {
            _pdf = pdf;
            _pageSize = pageSize;
        }

        /// <summary>
        /// Margins are ignored in this stub, unlike iText, so images are drawn from the page's
        /// top-left corner.
        /// </summary>
        public void SetMargins(float top, float right, float bottom, float left) { }

        public Document Add(IBlockElement element)
        {
            // The break type is ignored: any AreaBreak makes the next image start a new page, and
            // the page is added only when that image arrives.
            if (element is AreaBreak)
            {
                _page = null;
                return this;
            }
            if (element is Image image)
            {
                if (MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.ImageSourceImpl is null)
                    MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.ImageSourceImpl = new PdfSharpCore.Utils.ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
                if (_page is null)
                {
                    _page = _pdf.Document.AddPage();
                    _page.Width = XUnit.FromPoint(_pageSize.GetWidth());
                    _page.Height = XUnit.FromPoint(_pageSize.GetHeight());
                    _y = 0;
                }
                var bytes = image.Data.Bytes;
                using var xImage = XImage.FromStream(() => new MemoryStream(bytes));
                using var graphics = XGraphics.FromPdfPage(_page, XGraphicsPdfPageOptions.Append);
                // An image without a set width is stretched to the full page width, where iText
                // draws it at its own size.
                var width = image.Width ?? _pageSize.GetWidth();
                var height = image.Height ?? xImage.PointHeight;
                graphics.DrawImage(xImage, 0, _y, width, height);
                _y += height;
            }
            return this;
        }

        public void Close() => _pdf.Close();
    }
}
