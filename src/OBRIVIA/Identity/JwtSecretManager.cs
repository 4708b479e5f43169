using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using OBRIVIA.Backend.Services;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Identity
{
    /// <summary>
    /// The key that signs the access tokens: made once, kept in dbo.Settings (JwtSecretKey).
    /// </summary>
    public class JwtSecretManager
    {
        public string GetOrGenerateSecretKey()
        {
            string key = SQLUtilities.GetValueSQL("SELECT SettingValue FROM dbo.Settings WHERE SettingName = 'JwtSecretKey'")?.ToString();
            if (string.IsNullOrEmpty(key))
            {
                key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
                SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.Settings (SettingName, SettingValue) VALUES ('JwtSecretKey', @key)", parameters: new { key });
            }
            return key;
        }
    }

    /// <summary>
    /// An access token and the refresh token that renews it.
    /// </summary>
    public record TokenResponse(string access_token, string refresh_token, int expires_in, string token_type = "Bearer");

    /// <summary>
    /// Issues the tokens of a user.
    /// </summary>
    public interface ITokenClaimsService
    {
        Task<TokenResponse> GetTokenAsync(string userName);

        Task<TokenResponse> RefreshTokenAsync(string refreshToken);
    }

    /// <summary>
    /// Issues JWTs with the user's claims (ApplicationClaimsFactory), kept in dbo.ApiTokens.
    /// </summary>
    public class IdentityTokenClaimService : ITokenClaimsService
    {
        private readonly UserManager<ApplicationUser> userManager;
        private readonly IUserClaimsPrincipalFactory<ApplicationUser> claimsFactory;
        private readonly JwtSecretManager secretManager;
        private readonly ITokenValidationService validation;

        public IdentityTokenClaimService(UserManager<ApplicationUser> userManager, IUserClaimsPrincipalFactory<ApplicationUser> claimsFactory, JwtSecretManager secretManager, ITokenValidationService validation)
        {
            this.userManager = userManager;
            this.claimsFactory = claimsFactory;
            this.secretManager = secretManager;
            this.validation = validation;
        }

        public async Task<TokenResponse> GetTokenAsync(string userName)
        {
            var user = await userManager.FindByNameAsync(userName);
            var principal = await claimsFactory.CreateAsync(user);
            string tokenId = Guid.NewGuid().ToString("N");
            ((ClaimsIdentity)principal.Identity).AddClaim(new Claim(JwtRegisteredClaimNames.Jti, tokenId));
            int minutes = int.TryParse(Config.AppSettings["TokenExpirationMinutes"]?.Value, out int m) ? m : 60;
            var signingKey = new SymmetricSecurityKey(Convert.FromBase64String(secretManager.GetOrGenerateSecretKey())) { KeyId = "hs-2025-09" };
            string accessToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Subject = (ClaimsIdentity)principal.Identity,
                Expires = DateTime.UtcNow.AddMinutes(minutes),
                SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256)
            });
            string refreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48));
            SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.ApiTokens (TokenId, UserId, RefreshToken, Expires) VALUES (@tokenId, @userId, @refreshToken, @expires)",
                parameters: new { tokenId, userId = user.Id, refreshToken, expires = DateTime.UtcNow.AddMinutes(minutes) });
            validation.Add(tokenId);
            return new TokenResponse(accessToken, refreshToken, minutes * 60);
        }

        public async Task<TokenResponse> RefreshTokenAsync(string refreshToken)
        {
            var row = SQLUtilities.GetRows("SELECT TokenId, UserId FROM dbo.ApiTokens WHERE RefreshToken = @refreshToken AND Revoked = 0 AND Expires > now() at time zone 'utc'", parameters: new { refreshToken }).FirstOrDefault();
            if (row == null || SQLUtilities.ExecuteNonQuery("UPDATE dbo.ApiTokens SET Revoked = 1 WHERE TokenId = @tokenId AND Revoked = 0", parameters: new { tokenId = row["TokenId"] }) == 0) return null;
            validation.Revoke(row["TokenId"].ToString());
            var user = await userManager.FindByIdAsync(row["UserId"].ToString());
            return user == null ? null : await GetTokenAsync(user.UserName);
        }
    }
}
