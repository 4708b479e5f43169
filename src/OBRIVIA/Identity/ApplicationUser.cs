using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using OBRIVIA.Context;
using OBRIVIA.Models.Identity;

namespace OBRIVIA.Identity
{
    /// <summary>
    /// A user of the application, with culture and role.
    /// </summary>
    public class ApplicationUser : IdentityUser
    {
        public string CultureId { get; set; }
        public string RoleId { get; set; }
    }

    /// <summary>
    /// The user manager, which also finds the application's roles (dbo.Roles).
    /// </summary>
    public class ApplicationUserManager<TUser> : UserManager<TUser> where TUser : class
    {
        private readonly AppIdentityDbContext context;

        public ApplicationUserManager(IUserStore<TUser> store, IOptions<IdentityOptions> optionsAccessor, IPasswordHasher<TUser> passwordHasher, IEnumerable<IUserValidator<TUser>> userValidators,
            IEnumerable<IPasswordValidator<TUser>> passwordValidators, ILookupNormalizer keyNormalizer, IdentityErrorDescriber errors, IServiceProvider services, ILogger<UserManager<TUser>> logger, AppIdentityDbContext context)
            : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
        {
            this.context = context;
        }

        public ApplicationRole FindRole(string roleId) => roleId == null ? null : context.ApplicationRoles.AsNoTracking().FirstOrDefault(r => r.RoleId == roleId);
    }

    /// <summary>
    /// Decides whether a user whose password is right may sign in.
    /// </summary>
    public interface ISignInPolicy
    {
        bool CanSignIn(ApplicationUser user);
    }

    /// <summary>
    /// A user may sign in when the role it has exists.
    /// </summary>
    public class ApplicationSignInPolicy : ISignInPolicy
    {
        private readonly AppIdentityDbContext context;

        public ApplicationSignInPolicy(AppIdentityDbContext context) => this.context = context;

        public bool CanSignIn(ApplicationUser user) => context.ApplicationRoles.Any(r => r.RoleId == user.RoleId);
    }

    /// <summary>
    /// The sign-in manager, which asks the sign-in policy too.
    /// </summary>
    public class ApplicationSignInManager<TUser> : SignInManager<TUser> where TUser : ApplicationUser
    {
        private readonly ISignInPolicy policy;

        public ApplicationSignInManager(UserManager<TUser> userManager, IHttpContextAccessor contextAccessor, IUserClaimsPrincipalFactory<TUser> claimsFactory, IOptions<IdentityOptions> optionsAccessor,
            ILogger<SignInManager<TUser>> logger, Microsoft.AspNetCore.Authentication.IAuthenticationSchemeProvider schemes, IUserConfirmation<TUser> confirmation, ISignInPolicy policy)
            : base(userManager, contextAccessor, claimsFactory, optionsAccessor, logger, schemes, confirmation)
        {
            this.policy = policy;
        }

        public override async Task<bool> CanSignInAsync(TUser user) => await base.CanSignInAsync(user) && policy.CanSignIn(user);
    }
}
