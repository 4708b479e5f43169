using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace OBRIVIA.Web
{
    public interface IGlobalVars { }

    /// <summary>
    /// The current request's user.
    /// </summary>
    public class GlobalVars : IGlobalVars
    {
        /// <summary>
        /// The token of the current request's user; anonymous when nobody is signed in.
        /// </summary>
        public static ConfToken ConfToken => new ConfToken(ServiceProvider.Services?.GetService<IHttpContextAccessor>()?.HttpContext?.User);
    }

    /// <summary>
    /// Who a request runs for.
    /// </summary>
    public class ConfToken
    {
        public UserSecurity UserSecurity { get; }

        public ConfToken(ClaimsPrincipal user)
        {
            UserSecurity = new UserSecurity
            {
                UserId = user?.FindFirstValue(ClaimTypes.NameIdentifier),
                UserName = user?.Identity?.Name ?? "anonymous",
                RoleId = user?.FindFirstValue(ClaimTypes.Role),
                CultureId = user?.FindFirstValue("CultureId"),
                IsAdministrator = string.Equals(user?.FindFirstValue("IsAdmin"), "true", StringComparison.OrdinalIgnoreCase),
            };
        }
    }

    /// <summary>
    /// The signed-in user's identity and rights.
    /// </summary>
    public class UserSecurity
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string RoleId { get; set; }
        public string CultureId { get; set; }
        public bool IsAdministrator { get; set; }
        /// <summary>
        /// The user's mail account (dbo.EmailAccounts), loaded when first asked; null when none.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public EmailAccountSettings EmailAccountSettings => emailAccountSettings ??= EmailAccountSettings.Load(UserId);
        private EmailAccountSettings emailAccountSettings;
    }
}
