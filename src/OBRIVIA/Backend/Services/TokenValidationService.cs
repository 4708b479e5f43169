using System.Collections.Concurrent;
using System.Data;
using Microsoft.Extensions.Hosting;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Backend.Services
{
    /// <summary>
    /// The access tokens that were issued and not revoked, by id.
    /// </summary>
    public interface ITokenValidationService
    {
        bool IsValid(string tokenId);
        void Add(string tokenId);
        void Revoke(string tokenId);
    }

    public class TokenValidationService : ITokenValidationService
    {
        private readonly ConcurrentDictionary<string, bool> tokens = new();

        public bool IsValid(string tokenId) => tokenId != null && tokens.ContainsKey(tokenId);

        public void Add(string tokenId) => tokens[tokenId] = true;

        public void Revoke(string tokenId) => tokens.TryRemove(tokenId, out _);
    }

    /// <summary>
    /// Loads the unrevoked, unexpired tokens of dbo.ApiTokens at start.
    /// </summary>
    public class TokenCacheLoaderService : IHostedService
    {
        private readonly ITokenValidationService validation;

        public TokenCacheLoaderService(ITokenValidationService validation) => this.validation = validation;

        public Task StartAsync(CancellationToken cancellationToken)
        {
            foreach (DataRow row in SQLUtilities.ExecuteSqlToDataTable("SELECT TokenId FROM dbo.ApiTokens WHERE Revoked = 0 AND Expires > now() at time zone 'utc'").Rows)
                validation.Add(row["TokenId"].ToString());
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
