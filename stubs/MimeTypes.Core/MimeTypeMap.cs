// Stand-in for the MimeTypes.Core NuGet package (not served here): the one member this project
// calls, handing the lookup on to ASP.NET Core's extension table.
using Microsoft.AspNetCore.StaticFiles;

namespace MimeTypes.Core;

public static class MimeTypeMap
{
    private static readonly FileExtensionContentTypeProvider Provider = new();

    public static string GetMimeType(string extension, string defaultMimeType) =>
        Provider.TryGetContentType("file" + extension, out var contentType) ? contentType : defaultMimeType;
}
