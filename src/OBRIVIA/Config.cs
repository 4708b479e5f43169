using System.Collections.Generic;
using System.Data;
using Microsoft.Extensions.Configuration;
using OBRIVIA.Data;

namespace OBRIVIA
{
    /// <summary>
    /// Application configuration: the settings of dbo.Settings, falling back to the configuration file.
    /// </summary>
    public static class Config
    {
        private static IConfiguration configuration;

        /// <summary>
        /// The configuration of conf/appsettings.json and the environment variables.
        /// </summary>
        public static IConfiguration Configuration => configuration ??= new ConfigurationBuilder().SetBasePath(Path.Combine(Directory.GetCurrentDirectory(), "conf"))
            .AddJsonFile("appsettings.json", optional: true).AddEnvironmentVariables().Build();

        /// <summary>
        /// The current settings, read from dbo.Settings.
        /// </summary>
        public static SettingCollection AppSettings => new SettingCollection();
    }

    /// <summary>
    /// One setting.
    /// </summary>
    public class Setting
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// The rows of dbo.Settings by name, with the configuration's top-level keys behind them.
    /// </summary>
    public class SettingCollection
    {
        private readonly Dictionary<string, Setting> settings = new(StringComparer.OrdinalIgnoreCase);

        public SettingCollection()
        {
            try
            {
                using var dataManager = new DataManager("ConfConnectionString");
                foreach (DataRow row in dataManager.DataTable("SELECT SettingName, SettingValue FROM dbo.Settings").Rows)
                    settings[row["SettingName"].ToString()] = new Setting { Value = row["SettingValue"]?.ToString() };
            }
            catch (Exception) { }
        }

        public bool Contains(string name) => this[name] != null;

        public Setting this[string name] => settings.TryGetValue(name, out var setting) ? setting
            : Config.Configuration[name] is string value ? new Setting { Value = value } : null;
    }

    /// <summary>
    /// The application's services, for the static classes.
    /// </summary>
    public static class ServiceProvider
    {
        public static IServiceProvider Services { get; private set; }

        public static void Initialize(IServiceProvider services) => Services = services;
    }
}
