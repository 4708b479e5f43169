using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Npgsql;
using Xunit;

namespace Obrivia.Backend.Tests
{
    /// <summary>
    /// Recreates the test database from src/Database/obrivia.sql, starts the built program on a port of its own
    /// and signs in at /token as the seeded admin.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string Password = "Obrivia#2026";
        public static readonly string Root = FindRoot();
        private readonly Process process;
        public string ConnectionString { get; }
        public string BaseUrl { get; }
        public string WorkDir { get; } = Directory.CreateTempSubdirectory("obrivia-").FullName;
        public HttpClient Client { get; }

        public ServerFixture()
        {
            string database = (Environment.GetEnvironmentVariable("OBRIVIA_TEST_DB") ?? "obrivia_test").ToLowerInvariant();
            string server = Environment.GetEnvironmentVariable("OBRIVIA_TEST_PG") ?? "Host=127.0.0.1;Username=obrivia;Password=obrivia";
            using (var admin = new NpgsqlConnection(server + ";Database=postgres"))
            {
                admin.Open();
                new NpgsqlCommand($"DROP DATABASE IF EXISTS {database} WITH (FORCE); CREATE DATABASE {database}", admin).ExecuteNonQuery();
            }
            ConnectionString = $"{server};Database={database};Search Path=dbo";
            Sql(File.ReadAllText(Path.Combine(Root, "src/Database/obrivia.sql")));

            BaseUrl = $"http://127.0.0.1:{FreePort()}";
            string configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            var start = new ProcessStartInfo("dotnet", Path.Combine(Root, $"src/bin/{configuration}/net10.0/Obrivia.Backend.dll")) { WorkingDirectory = WorkDir };
            start.Environment["ConnectionStrings__ConfConnectionString"] = ConnectionString;
            start.Environment["ConnectionStrings__DataConnectionString"] = ConnectionString;
            start.Environment["Kestrel__Endpoints__Http__Url"] = BaseUrl.Replace("127.0.0.1", "*");
            start.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
            process = Process.Start(start);
            for (int i = 0; ; i++)
            {
                try
                {
                    if (new HttpClient().GetAsync(BaseUrl + "/swagger/v1/swagger.json").Result.IsSuccessStatusCode) break;
                }
                catch (Exception) when (i < 120) { }
                Thread.Sleep(500);
            }
            Client = ClientFor("admin");
        }

        /// <summary>
        /// A client signed in as a user, based at the given path of the program.
        /// </summary>
        public HttpClient ClientFor(string userName, string path = "")
        {
            var client = new HttpClient { BaseAddress = new Uri(BaseUrl + path) };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SignIn(userName)["access_token"].ToString());
            return client;
        }

        /// <summary>
        /// Signs in at /token; the answer, or the status when it is not 200.
        /// </summary>
        public JsonNode SignIn(string userName, string password = Password)
        {
            var response = new HttpClient().PostAsync(BaseUrl + "/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = userName, ["password"] = password })).Result;
            return response.IsSuccessStatusCode ? JsonNode.Parse(response.Content.ReadAsStringAsync().Result) : new JsonObject { ["status"] = (int)response.StatusCode };
        }

        /// <summary>
        /// Posts a JSON body to an api/backend action and answers the JSON it returns.
        /// </summary>
        public JsonNode Post(string path, object body = null)
        {
            var response = Client.PostAsJsonAsync(path, body ?? new { }).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            return text == "" ? null : JsonNode.Parse(text);
        }

        /// <summary>
        /// Runs SQL on the test database; the first column of the first row.
        /// </summary>
        public object Sql(string sql)
        {
            using var connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            return new NpgsqlCommand(sql, connection).ExecuteScalar();
        }

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit();
        }

        /// <summary>
        /// Starts a stand-in program of stubs/ on a port of its own; the process and its URL.
        /// </summary>
        public static (Process, string) StartStandIn(string name)
        {
            int port = FreePort();
            string configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            var process = Process.Start("dotnet", $"{Root}/stubs/{name}/bin/{configuration}/net10.0/{name}.dll --urls http://127.0.0.1:{port}");
            for (int i = 0; i < 100 && !new TcpClient().ConnectAsync("127.0.0.1", port).ContinueWith(task => task.IsCompletedSuccessfully).Result; i++) Thread.Sleep(200);
            return (process, $"http://127.0.0.1:{port}");
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Obrivia.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
