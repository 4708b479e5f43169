using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Identity;

namespace obriviaControllers.Identity
{
    /// <summary>
    /// Sign-in with a user name and password (OAuth's password grant) and renewal with a refresh token.
    /// </summary>
    [ApiController]
    [AllowAnonymous]
    public class TokenController : ControllerBase
    {
        [HttpPost("/token")]
        public async Task<ActionResult> Token([FromForm] string username, [FromForm] string password, [FromServices] ApplicationSignInManager<ApplicationUser> signInManager, [FromServices] ITokenClaimsService tokens)
        {
            var user = await signInManager.UserManager.FindByNameAsync(username ?? "");
            if (user == null || !(await signInManager.CheckPasswordSignInAsync(user, password ?? "", true)).Succeeded)
                return Unauthorized(new { error = "invalid_grant" });
            return Ok(await tokens.GetTokenAsync(user.UserName));
        }

        [HttpPost("/refresh_token")]
        public async Task<ActionResult> RefreshToken([FromForm] string refresh_token, [FromServices] ITokenClaimsService tokens)
            => await tokens.RefreshTokenAsync(refresh_token ?? "") is TokenResponse response ? Ok(response) : Unauthorized(new { error = "invalid_grant" });
    }
}
