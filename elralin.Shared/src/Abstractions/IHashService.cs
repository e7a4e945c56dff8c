/*
 * Hashes text and checks a plain text against a stored hash.
 */
namespace elralin.Shared.Abstractions;

public interface IHashService
{
    bool Compare(string text, string hash);
    string Hash(string text);
}
