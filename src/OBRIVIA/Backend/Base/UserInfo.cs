using System.Collections.Generic;

namespace OBRIVIA.Backend.Base
{
    /// <summary>
    /// Represents information about a user, including authentication status, claims, and claim type definitions.
    /// </summary>
    /// <remarks>It provides properties for managing user
    /// authentication state and claims, which are commonly used in role-based access control and identity
    /// management.</remarks>
    public class UserInfo
    {
        /// <summary>
        /// Indicates whether the current user is authenticated (logged in).
        /// </summary>
        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// <para>
        /// The <see cref="ClaimTypes.Name"/> value of the <see cref="ClaimsIdentity"/>.
        /// If none was found, the default is <see cref="ClaimTypes.Name"/>.
        /// </para>
        /// </summary>
        public string NameClaimType { get; set; } = string.Empty;

        /// <summary>
        /// <para>
        /// The <see cref="ClaimTypes.Role"/> value of the <see cref="ClaimsIdentity"/>.
        /// If none was found, the default is <see cref="ClaimTypes.Role"/>.
        /// </para>
        /// </summary>
        public string RoleClaimType { get; set; } = string.Empty;

        /// <summary>
        /// All claims of the logged-in user.
        /// </summary>
        public IEnumerable<ClaimValue> Claims { get; set; } = new List<ClaimValue>();

        /// <summary>
        /// An default, anonymous user.
        /// </summary>
        public static readonly UserInfo Anonymous = new();
    }
}
