/*
 * Settings types implement this to name the configuration section they bind.
 */
namespace elralin.Shared.Abstractions;

public interface IAppOptions
{
    static abstract string ConfigSectionPath { get; }
}
