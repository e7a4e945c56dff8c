/*
 * Three compliance role names, kept as exact string constants for shared use.
 */
namespace elralin.Shared.Constants
{
    public static class ComplianceRolesConstants
    {
        public const string SECURITY_OFFICER = "Security Officer";
        public const string PRIVACY_OFFICER = "Privacy Officer";
        public const string COPLIANCE_OFFICER = "Compliance Officer";
    }
}
