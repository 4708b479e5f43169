using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace OBRIVIA.Backend
{
    /// <summary>
    /// The running installation: its paths, its licence and its frontend.
    /// </summary>
    public interface ICurrent
    {
        string MapBackPath(string path);
        void lCheckValue(string path);
        string LGetCurrentProduct();
        void ValidateFrontendConnection();
    }

    public class Current : ICurrent
    {
        private readonly IConfiguration configuration;
        private readonly ILogger<Current> logger;

        public Current(IConfiguration configuration, ILogger<Current> logger)
        {
            this.configuration = configuration;
            this.logger = logger;
        }

        /// <summary>
        /// A path under the application's folder ("~" is the folder itself).
        /// </summary>
        public string MapBackPath(string path)
            => Path.Combine(AppContext.BaseDirectory, path.TrimStart('~').Replace('\\', '/').TrimStart('/'));

        /// <summary>
        /// The licence check: a licence file signed by the maker must stand in the path. None ships, and its signature
        /// can only be verified with the maker's key, which is not here: the check refuses.
        /// </summary>
        public void lCheckValue(string path)
        {
            string file = Path.Combine(path, "obrivia.lic");
            if (!File.Exists(file)) throw new UnauthorizedAccessException($"No licence found at {file}");
            throw new UnauthorizedAccessException($"The licence at {file} cannot be verified");
        }

        public string LGetCurrentProduct() => configuration["ProjectName"] ?? "Obrivia";

        /// <summary>
        /// Logs a warning when nothing answers at FrontendEndpoint.
        /// </summary>
        public void ValidateFrontendConnection()
        {
            string endpoint = configuration["FrontendEndpoint"];
            Task.Run(async () =>
            {
                try
                {
                    using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                    await client.GetAsync(endpoint);
                }
                catch (Exception e)
                {
                    logger.LogWarning("The frontend does not answer at {endpoint}: {message}", endpoint, e.Message);
                }
            });
        }
    }
}
