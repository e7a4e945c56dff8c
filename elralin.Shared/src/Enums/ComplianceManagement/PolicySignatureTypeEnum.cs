/*
 * Signature party on a policy: Sender (0) or Provider (1).
 */
namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum PolicySignatureTypeEnum
    {
        Sender,
        Provider
    }
}
