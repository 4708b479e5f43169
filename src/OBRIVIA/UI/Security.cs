using System.Collections.Generic;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>Permissions (dbo.Security): a right (SecurityItem) of a role or user (SecurityId) on a key.</summary>
    public static class Security
    {
        /// <summary>Sets one permission; administrators only.</summary>
        public static bool SetSecurity(string securityType, string securityKey, string securityKey2, string securityItem, bool securityItemValue, string securityId, string securityKey3)
        {
            Admin();
            return SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.Security VALUES (@securityType, @securityKey, @securityKey2, @securityKey3, @securityId, @securityItem, @value) "
                + "ON CONFLICT (SecurityType, SecurityKey, SecurityKey2, SecurityKey3, SecurityId, SecurityItem) DO UPDATE SET SecurityItemValue = @value",
                parameters: new { securityType, securityKey, securityKey2 = securityKey2 ?? "", securityKey3 = securityKey3 ?? "", securityId, securityItem, value = securityItemValue ? 1 : 0 }) > 0;
        }

        /// <summary>The stored permissions for the keys; administrators only.</summary>
        public static List<Dictionary<string, object>> GetObjectKey(string securityType, string securityKey, string securityKey2, string securityKey3)
        {
            Admin();
            return SQLUtilities.GetRows("SELECT SecurityId, SecurityItem, SecurityItemValue FROM dbo.Security WHERE (SecurityType, SecurityKey, SecurityKey2, SecurityKey3) = (@securityType, @securityKey, @securityKey2, @securityKey3) ORDER BY 1, 2",
                parameters: new { securityType, securityKey, securityKey2 = securityKey2 ?? "", securityKey3 = securityKey3 ?? "" });
        }

        /// <summary>Whether the user (administrators always), or else its role, has a right on a key.</summary>
        public static bool HasRight(string securityType, string securityKey, string securityItem)
        {
            var user = GlobalVars.ConfToken.UserSecurity;
            return user.IsAdministrator || Convert.ToInt32(SQLUtilities.GetValueSQL("SELECT SecurityItemValue FROM dbo.Security WHERE (SecurityType, SecurityKey, SecurityItem) = (@securityType, @securityKey, @securityItem) "
                + "AND SecurityId IN (@userId, @roleId) ORDER BY SecurityId = @userId DESC LIMIT 1", parameters: new { securityType, securityKey, securityItem, userId = user.UserId ?? "", roleId = user.RoleId ?? "" })) == 1;
        }

        /// <summary>Refuses (UnauthorizedAccessException) all but administrators.</summary>
        public static void Admin()
        {
            if (!GlobalVars.ConfToken.UserSecurity.IsAdministrator) throw new UnauthorizedAccessException("Only administrators can do this");
        }
    }
}
