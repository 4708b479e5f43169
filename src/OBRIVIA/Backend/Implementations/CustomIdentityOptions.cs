/*
 * Applies password rules stored in the Settings table to ASP.NET Core Identity options. Configure
 * asks TryGetPasswordOptions for a PasswordOptions object. That method returns it from the shared
 * cache when present; otherwise it reads the five password settings from the database, caches the
 * result and returns it. If the load fails, Configure leaves the Identity password options
 * unchanged.
 */
using System;
using System.Data.Common;
using OBRIVIA.Caching;
using OBRIVIA.Data;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace OBRIVIA.Backend.Implementations
{
    public sealed class CustomIdentityOptions : IConfigureOptions<IdentityOptions>
    {
        public void Configure(IdentityOptions options)
        {
            if (TryGetPasswordOptions(out PasswordOptions pv))
            {
                options.Password.RequiredLength = pv.RequiredLength;
                options.Password.RequireDigit = pv.RequireDigit;
                options.Password.RequireLowercase = pv.RequireLowercase;
                options.Password.RequireUppercase = pv.RequireUppercase;
                options.Password.RequireNonAlphanumeric = pv.RequireNonAlphanumeric;
            }
        }
        private static bool TryGetPasswordOptions(out PasswordOptions pv)
        {
            // Intentar obtener de la cache
            var cachedValue = MyCache.GetItem("PasswordRequirements");
            // A cached value is used only if it is a PasswordOptions; anything else triggers a
            // reload.
            if (cachedValue is PasswordOptions cachedOptions)
            {
                pv = cachedOptions;
                return true;
            }
            // Valores por defecto
            pv = new PasswordOptions();
            // Cargar desde base de datos
            DataManager dataManager = null;
            try
            {
                // Settings absent from the table keep the PasswordOptions defaults, so an empty
                // result still counts as success and is cached.
                dataManager = new DataManager("ConfConnectionString");
                var dataTable = dataManager.DataTable($"SELECT SettingValue, SettingName FROM Settings WHERE SettingName in ('PasswordRequiredLength','PasswordRequireDigit','PasswordRequireLowercase','PasswordRequireNonLetterOrDigit','PasswordRequireUppercase')");

                foreach (System.Data.DataRow row in dataTable.Rows)
                {
                    // Names are trimmed and lower-cased so matching ignores case and padding. Rows
                    // with a blank name or a NULL value are skipped.
                    var key = row["SettingName"]?.ToString()?.Trim().ToLowerInvariant();
                    var raw = row["SettingValue"]?.ToString();
                    if (string.IsNullOrWhiteSpace(key) || raw == null)
                        continue;
                    switch (key)
                    {
                        case "passwordrequiredlength":
                            // A value that does not parse skips only that row, keeping the default
                            // or earlier value; if a name repeats, the last parsable row wins.
                            if (!int.TryParse(raw, out var required))
                                continue;
                            pv.RequiredLength = required;
                            break;
                        case "passwordrequiredigit":
                            if (!bool.TryParse(raw, out var digit))
                                continue;
                            pv.RequireDigit = digit;
                            break;
                        case "passwordrequirelowercase":
                            if (!bool.TryParse(raw, out var lower))
                                continue;
                            pv.RequireLowercase = lower;
                            break;
                        case "passwordrequireuppercase":
                            if (!bool.TryParse(raw, out var upper))
                                continue;
                            pv.RequireUppercase = upper;
                            break;
                        // The stored name PasswordRequireNonLetterOrDigit feeds
                        // RequireNonAlphanumeric.
                        case "passwordrequirenonletterordigit":
                            if (!bool.TryParse(raw, out var nonAlnum))
                                continue;
                            pv.RequireNonAlphanumeric = nonAlnum;
                            break;
                    }
                }
                // Guardamos los valores
                MyCache.AddItem("PasswordRequirements", pv);
                return true;
            }
            catch
            {
                // Nothing is cached on failure, so the next Configure call tries the database
                // again.
                return false;
            }
            finally
            {
                // The connection is closed on every path; the null check covers a constructor that
                // throws.
                dataManager?.Close();
            }
        }
    }
}
