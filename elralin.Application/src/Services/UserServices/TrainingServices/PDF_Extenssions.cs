/*
 * Fetches the PDF over HTTP(S) or reads it from disk, opens the bytes with PdfSharpCore and walks
 * each page's content stream, joining the string operands of text-showing operators with a newline
 * after each page.
 */
using System.Text;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;

namespace elralin.Application.Services.UserServices.TrainingServices;

/// <summary>
/// Reads the text of a PDF found at a URL or local path; a file that cannot be read gives an empty
/// string.
/// </summary>
public static class PDF_Extenssions
{
    public static string ReadPDF_File(string? location)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(location)) return string.Empty;
            byte[] bytes;
            // Only absolute http/https URIs are downloaded; file: URIs and relative or local paths
            // are read from the file system.
            if (Uri.TryCreate(location, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                using var http = new HttpClient();
                // Blocks on the download; a failed request falls into the catch and yields an
                // empty string.
                bytes = http.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            }
            else
            {
                bytes = File.ReadAllBytes(uri?.IsFile == true ? uri.LocalPath : location);
            }

            using var stream = new MemoryStream(bytes);
            using var document = PdfReader.Open(stream, PdfDocumentOpenMode.ReadOnly);
            var text = new StringBuilder();
            foreach (var page in document.Pages)
            {
                Collect(ContentReader.ReadContent(page), text);
                text.AppendLine();
            }
            return text.ToString();
        }
        catch
        {
            return string.Empty;
        }
    }

    private static void Collect(CObject content, StringBuilder text)
    {
        switch (content)
        {
            // Tj, TJ, ' and " are the PDF text-showing operators; TJ's array arrives as a
            // CSequence, so recursion reaches its strings and skips its kerning numbers.
            case COperator op when op.OpCode.Name is "Tj" or "TJ" or "'" or "\"":
                foreach (var operand in op.Operands) Collect(operand, text);
                break;
            case CSequence sequence:
                foreach (var item in sequence) Collect(item, text);
                break;
            case CString value:
                text.Append(value.Value);
                break;
        }
    }
}
