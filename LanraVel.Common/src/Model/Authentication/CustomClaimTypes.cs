/*
 * Claim type names read from identity tokens, plus the separator used when one claim holds several
 * values.
 */
namespace LanraVel.Common.Model.Authentication
{
    public static class CustomClaimTypes
    {
        // Azure providers
        public const string AdObjectId = "oid";
        public const string SelvedexAccessRole = "extension_SelvedexAccessRole";
        public const string SelvedexUserId = "extension_SelvedexUserID";
        public const string SelvedexMandantIds = "extension_SelvedexMandantIDs";
        public const string SelvedexUserGroupIds = "extension_SelvedexUserGroupIDs";
        public const string Language = "extension_Language";

        public const char ClaimsStringSeparator = ';';
    }
}
