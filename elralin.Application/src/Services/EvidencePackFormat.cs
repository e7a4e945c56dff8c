/*
 * Lists the two output formats for an evidence pack: PDF and ZIP.
 */
namespace elralin.Application.Services;

public enum EvidencePackFormat
{
    PDF,
    ZIP
}
