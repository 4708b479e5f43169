namespace OBRIVIA.Backend
{
    using System;
    using System.Security.Claims;
    using System.Threading.Tasks;
using OBRIVIA.Identity;
using Microsoft.AspNetCore.Identity;
    using Microsoft.Extensions.Options;
using obriviaControllers.Identity;

    public class ApplicationClaimsFactory : UserClaimsPrincipalFactory<ApplicationUser>
    {
        public ApplicationClaimsFactory(UserManager<ApplicationUser> userManager, IOptions<IdentityOptions> optionsAccessor) : base(userManager, optionsAccessor)
        {

        }

        public override async Task<ClaimsPrincipal> CreateAsync(ApplicationUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var identity = await GenerateClaimsAsync(user).ConfigureAwait(false);

            return new ClaimsPrincipal(identity);
        }

        protected override async Task<ClaimsIdentity> GenerateClaimsAsync(ApplicationUser user)
        {
            var identity = await base.GenerateClaimsAsync(user);
            
            if(!string.IsNullOrEmpty(user.CultureId)) identity.AddClaim(new Claim("CultureId", user.CultureId));

            if (!string.IsNullOrEmpty(user.RoleId)) identity.AddClaim(new Claim(ClaimTypes.Role, user.RoleId));

            var role = ((ApplicationUserManager<ApplicationUser>)UserManager).FindRole(user.RoleId);
            if (role != null)
                identity.AddClaim(new Claim("IsAdmin", role.IsAdmin.ToString()));
            return identity;
        }
    }
}
