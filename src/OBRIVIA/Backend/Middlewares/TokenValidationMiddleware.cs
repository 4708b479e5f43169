using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.JsonWebTokens;
using OBRIVIA.Backend.Services;

namespace OBRIVIA.Backend.Middlewares
{
    /// <summary>
    /// Authenticates a request that carries a bearer token, when the token was issued and not revoked; else answers 401.
    /// </summary>
    public class TokenValidationMiddleware
    {
        private readonly RequestDelegate next;

        public TokenValidationMiddleware(RequestDelegate next) => this.next = next;

        public async Task InvokeAsync(HttpContext context, ITokenValidationService validation)
        {
            if (context.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                var result = await context.AuthenticateAsync("Bearer");
                if (!result.Succeeded || !validation.IsValid(result.Principal.FindFirst(JwtRegisteredClaimNames.Jti)?.Value))
                {
                    context.Response.StatusCode = 401;
                    await context.Response.WriteAsJsonAsync(new { error = "Unauthorized access. Please provide a valid token." });
                    return;
                }
                context.User = result.Principal;
            }
            await next(context);
        }
    }
}
