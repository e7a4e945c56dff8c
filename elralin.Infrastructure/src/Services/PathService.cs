/*
 * Gives the hosting environment's web root, or a relative path combined with it.
 */
using Microsoft.AspNetCore.Hosting;
using elralin.Shared.Abstractions;


namespace elralin.Infrastructure.Services;

public class PathService : IPathService
{
    private readonly IWebHostEnvironment _env;

    public PathService(IWebHostEnvironment env)
    {
        _env = env;
    }

    public string GetWwwRootPath()
    {
        return _env.WebRootPath;
    }

    public string GetExactWwwRootPath(string path)
    {
        // If path is absolute, Path.Combine returns it unchanged.
        return System.IO.Path.Combine(_env.WebRootPath, path);
    }
}
