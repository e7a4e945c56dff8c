/*
 * Returns the wwwroot path, either alone or for a given path.
 */
namespace elralin.Shared.Abstractions;

public interface IPathService
{
    string GetWwwRootPath();
    string GetExactWwwRootPath(string path);
}
