using System.Data;
using OBRIVIA.Backend;
using OBRIVIA.Caching;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Utilities.Updater.Models;
using OBRIVIA.Web;
using static OBRIVIA.Backend.Models.ui.EditControllerModel;

namespace OBRIVIA.UI
{
    /// <summary>System administration.</summary>
    public static class Sys
    {
        private static string UserId => GlobalVars.ConfToken.UserSecurity.UserId;

        private static IApplicationInfoProvider App => ServiceProvider.Services.GetRequiredService<IApplicationInfoProvider>();

        private static Dictionary<string, object> Params(Dictionary<string, object> storedParams)
        {
            Security.Admin();
            var values = (storedParams ?? new()).Where(p => p.Value != null).ToDictionary(p => p.Key, p => (object)p.Value.ToString(), StringComparer.OrdinalIgnoreCase);
            return Util.IsBlank(values.GetValueOrDefault("ObjectName")) ? throw new LocalizedException("The object needs a name") : values;
        }

        /// <summary>Makes an object (ObjectName, TableName, Descrip, KeyFields, ConnStringId) with a property per column.</summary>
        public static Dictionary<string, object> CreateObject(Dictionary<string, object> storedParams)
        {
            var values = Params(storedParams);
            string name = values["ObjectName"].ToString();
            values.TryAdd("ConnStringId", "DataConnectionString");
            values.TryAdd("Descrip", name);
            values.TryAdd("KeyFields", SQLUtilities.GetValueSQL("SELECT attname FROM pg_attribute WHERE attrelid = to_regclass(@TableName) AND attnum = 1", values["ConnStringId"].ToString(), values)
                ?? throw new LocalizedException($"Table {values.GetValueOrDefault("TableName")} not found"));
            SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.Objects VALUES (@ObjectName, @Descrip, @TableName, @KeyFields, @ConnStringId)", parameters: values);
            Edit.AddNewProperties(name, Edit.GetNewProperties(name));
            return EntityCollection.GetDefinition(name);
        }

        /// <summary>Changes an object (Descrip, TableName, KeyFields, ConnStringId).</summary>
        public static Dictionary<string, object> UpdateObject(Dictionary<string, object> storedParams)
        {
            var values = Params(storedParams);
            string set = string.Join(", ", new[] { "Descrip", "TableName", "KeyFields", "ConnStringId" }.Where(values.ContainsKey).Select(f => $"{f} = @{f}"));
            if (set == "" || SQLUtilities.ExecuteNonQuery($"UPDATE dbo.Objects SET {set} WHERE ObjectName = @ObjectName", parameters: values) == 0)
                throw new LocalizedException($"Object {values["ObjectName"]} not found or nothing to change");
            return EntityCollection.GetDefinition(values["ObjectName"].ToString());
        }

        /// <summary>The tables of the data database with their columns.</summary>
        public static object GetDBSchema()
        {
            Security.Admin();
            return SQLUtilities.GetRows(@"SELECT table_schema || '.' || table_name AS tablename, column_name, data_type FROM information_schema.columns
                WHERE table_schema NOT IN ('pg_catalog', 'information_schema') ORDER BY 1, ordinal_position", "DataConnectionString")
                .GroupBy(r => r["tablename"]).Select(g => new { TableName = g.Key, Columns = g.Select(r => new { Name = r["column_name"], Type = r["data_type"] }) }).ToList();
        }

        /// <summary>The columns that each SQL (by name) returns on a connection.</summary>
        public static Dictionary<string, List<string>> GetSubqueriesColumns(Dictionary<string, string> subqueries, string connStringId)
        {
            Security.Admin();
            using var dataManager = new DataManager(Util.IsBlank(connStringId) ? "DataConnectionString" : connStringId);
            return subqueries.ToDictionary(q => q.Key, q => dataManager.DataTable($"SELECT * FROM ({q.Value}) AS q WHERE 1 = 0").Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList());
        }

        /// <summary>An object's relations (dbo.ObjectRelations) with the related object's properties.</summary>
        public static List<Dictionary<string, object>> getRelatedObjetsAndProps(string objectName)
        {
            EntityCollection.GetDefinition(objectName);
            var related = SQLUtilities.GetRows(@"SELECT *, CASE WHEN ParentObjectName = @objectName THEN ChildObjectName ELSE ParentObjectName END AS ObjectName
                FROM dbo.ObjectRelations WHERE @objectName IN (ParentObjectName, ChildObjectName) ORDER BY 1", parameters: new { objectName });
            foreach (var row in related) row["Properties"] = WA_Entity.Properties(row["ObjectName"].ToString());
            return related;
        }

        /// <summary>Whether the first object is a parent of the second.</summary>
        public static bool AreParents(string objectName1, string objectName2)
            => (bool)SQLUtilities.GetValueSQL("SELECT EXISTS (SELECT 1 FROM dbo.ObjectRelations WHERE ParentObjectName = @objectName1 AND ChildObjectName = @objectName2)", parameters: new { objectName1, objectName2 });

        /// <summary>An object's description for people, with its properties.</summary>
        public static object GetFriendlyObjectInformation(string objectName) => new
        {
            ObjectName = objectName,
            Descrip = new Translator().Translate(EntityCollection.GetDefinition(objectName)["Descrip"]?.ToString()),
            Properties = WA_Entity.Properties(objectName)
        };

        /// <summary>An object's view.</summary>
        public static Dictionary<string, object> GetView(string objectName, string viewName)
            => SQLUtilities.GetRows("SELECT * FROM dbo.ObjectViews WHERE ObjectName = @objectName AND ViewName = @viewName", parameters: new { objectName, viewName }).FirstOrDefault()
                ?? throw new LocalizedException($"View {viewName} of {objectName} not found");

        /// <summary>Saves an object's view with its SQL, which must run.</summary>
        public static bool saveView(string objectName, string viewName, string mode, List<string> properties, string sql)
        {
            Security.Admin();
            if (Util.IsBlank(viewName)) throw new LocalizedException("The view needs a name");
            validateView(objectName, sql);
            return SQLUtilities.ExecuteNonQuery(@"INSERT INTO dbo.ObjectViews VALUES (@objectName, @viewName, @viewName, @sql)
                ON CONFLICT (ObjectName, ViewName) DO UPDATE SET SQL = EXCLUDED.SQL", parameters: new { objectName, viewName, sql }) > 0;
        }

        /// <summary>Whether a view's SQL runs; else an error with the database's message.</summary>
        public static bool validateView(string objectName, string sql)
        {
            Security.Admin();
            using var dataManager = new DataManager(EntityCollection.GetDefinition(objectName)["ConnStringId"].ToString(), true);
            try
            {
                dataManager.DataTable($"SELECT * FROM ({sql}) AS vw WHERE 1 = 0");
                return true;
            }
            catch (Exception ex)
            {
                throw new LocalizedException("The view's SQL does not run: " + ex.Message, title: "Invalid view");
            }
        }

        /// <summary>Whether a view's SQL runs; administrators only.</summary>
        public static bool testView(string objectName, string sql)
        {
            Security.Admin();
            return Runs(() => validateView(objectName, sql));
        }

        /// <summary>An object's saved filters: everyone's and the user's.</summary>
        public static List<Dictionary<string, object>> GetFilters(string objectName)
            => SQLUtilities.GetRows("SELECT FilterId, FilterName, FilterSQL, UserId IS NULL AS Generic FROM dbo.SavedFilters WHERE ObjectName = @objectName AND (UserId IS NULL OR UserId = @userId) ORDER BY FilterName",
                parameters: new { objectName, userId = UserId });

        /// <summary>Saves a filter (new, or searchId's), generic or the user's, from property values or (type "sql") a condition.</summary>
        public static int saveFilter(string searchId, string filterName, string objectName, string type, bool generic, object properties)
        {
            if (Util.IsBlank(filterName)) throw new LocalizedException("The filter needs a name");
            EntityCollection.GetDefinition(objectName);
            var values = new { searchId, filterName, objectName, userId = generic ? null : UserId, me = UserId, filterSQL = type == "sql" ? properties?.ToString() : Module.FilterWhere(null, properties) };
            return Convert.ToInt32(SQLUtilities.GetValueSQL(Util.IsBlank(searchId)
                ? "INSERT INTO dbo.SavedFilters (ObjectName, FilterName, UserId, FilterSQL) VALUES (@objectName, @filterName, @userId, @filterSQL) RETURNING FilterId"
                : @"UPDATE dbo.SavedFilters SET FilterName = @filterName, UserId = @userId, FilterSQL = @filterSQL
                    WHERE FilterId = CAST(@searchId AS integer) AND ObjectName = @objectName AND (UserId IS NULL OR UserId = @me) RETURNING FilterId", parameters: values)
                ?? throw new LocalizedException($"Filter {searchId} not found"));
        }

        /// <summary>The searchable objects with the user's order and choice.</summary>
        public static List<Dictionary<string, object>> GetUserSearchSettings()
            => SQLUtilities.GetRows(@"SELECT s.SearchId, s.ObjectName, s.Descrip, s.SearchFields, COALESCE(u.OrderNum, s.OrderNum) AS OrderNum, COALESCE(u.Checked, 1) AS Checked
                FROM dbo.ObjectSearches s LEFT JOIN dbo.UserSearchSettings u ON u.SearchId = s.SearchId AND u.UserId = @userId ORDER BY 5, 1", parameters: new { userId = UserId });

        /// <summary>Keeps the user's order of the searches.</summary>
        public static bool SaveUserSearchSettingsOrder(List<string> orderedObjects) => orderedObjects.Select((searchId, i) => SearchSetting("OrderNum", searchId, i)).ToList().All(saved => saved);

        /// <summary>Keeps whether the user searches in a search's object.</summary>
        public static bool SaveUserSearchSettingsCheck(string searchId, bool @checked) => SearchSetting("Checked", searchId, @checked ? 1 : 0);

        private static bool SearchSetting(string column, string searchId, int value)
            => SQLUtilities.ExecuteNonQuery($"INSERT INTO dbo.UserSearchSettings (UserId, SearchId, {column}) VALUES (@userId, @searchId, @value) ON CONFLICT (UserId, SearchId) DO UPDATE SET {column} = @value",
                parameters: new { userId = UserId, searchId, value }) > 0;

        /// <summary>Finds a text in the user's checked searches (or the object's): 20 rows of each, and the count when asked.</summary>
        public static List<object> SearchObjects(string findString, bool enableCount, string objectName)
        {
            if (Util.IsBlank(findString)) throw new LocalizedException("Nothing to search");
            var results = new List<object>();
            var find = new { find = $"%{findString}%" };
            foreach (var search in GetUserSearchSettings().Where(s => Util.IsBlank(objectName) ? Convert.ToInt32(s["Checked"]) == 1 : s["ObjectName"].ToString() == objectName))
            {
                var definition = EntityCollection.GetDefinition(search["ObjectName"].ToString());
                string from = $"FROM {definition["TableName"]} WHERE " + string.Join(" OR ", search["SearchFields"].ToString().Split(',').Select(f => $"CAST({f} AS text) ILIKE @find"));
                using var dataManager = new DataManager(definition["ConnStringId"].ToString());
                var rows = dataManager.Rows($"SELECT * {from} LIMIT 20", find);
                if (rows.Count > 0)
                    results.Add(new { SearchId = search["SearchId"], ObjectName = search["ObjectName"], Descrip = search["Descrip"], Count = enableCount ? dataManager.ExecuteScalar($"SELECT count(*) {from}", find) : null, Rows = rows });
            }
            return results;
        }

        private static Dictionary<string, string> Skin(string skinId)
        {
            Security.Admin();
            var skins = MyCache.GetItem("SkinCacheVars") as Dictionary<string, Dictionary<string, string>> ?? new();
            MyCache.AddItem("SkinCacheVars", skins);
            return skins.TryGetValue(skinId ?? "", out var vars) ? vars : skins[skinId ?? ""] = new();
        }

        /// <summary>Sets a skin's variables in the cache.</summary>
        public static Dictionary<string, string> SetSkinCacheVars(Dictionary<string, string> varValues, string skinId)
        {
            var vars = Skin(skinId);
            foreach (var pair in varValues ?? new()) vars[pair.Key] = pair.Value;
            return vars;
        }

        /// <summary>Keeps a skin's cached variables in dbo.SkinVars.</summary>
        public static int SaveSkinCacheVars(string skinId)
            => Skin(skinId).Sum(pair => SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.SkinVars VALUES (@skinId, @name, @value) ON CONFLICT (SkinId, VarName) DO UPDATE SET VarValue = @value",
                parameters: new { skinId, name = pair.Key, value = pair.Value }));

        /// <summary>Drops the cached skin variables.</summary>
        public static bool ResetSkinCacheVars()
        {
            Security.Admin();
            MyCache.RemoveItem("SkinCacheVars");
            return true;
        }

        /// <summary>Whether both databases answer.</summary>
        public static bool IsConnectionAlive() => new[] { "ConfConnectionString", "DataConnectionString" }.All(c => Runs(() => SQLUtilities.GetValueSQL("SELECT 1", c)));

        private static bool Runs(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Who views a module's object.</summary>
        public static object IsObserverModule(string userId, string moduleName, string objectName, string objectWhere)
            => Page.GetSetModuleViewers(userId, moduleName, objectName, objectWhere, false);

        /// <summary>Whether the application runs with its databases, and its version.</summary>
        public static object ApplicationStatus() => new { Status = IsConnectionAlive() ? "Running" : "DatabaseUnavailable", Version = App.CurrentVersion };

        /// <summary>Applies a version's configuration changes (SQL) and makes it the current version.</summary>
        public static string UpdateChanges(string version, List<string> changes)
        {
            Security.Admin();
            if (!Version.TryParse(version, out var target) || target <= Version.Parse(App.CurrentVersion)) throw new LocalizedException($"Version {version} is not newer than {App.CurrentVersion}");
            using var dataManager = new DataManager("ConfConnectionString", true);
            foreach (string change in changes ?? new()) dataManager.ExecuteNonQuery(change);
            dataManager.ExecuteNonQuery("UPDATE dbo.Settings SET SettingValue = @version WHERE SettingName = 'CurrentVersion'", new { version });
            dataManager.Commit();
            App.RefreshVersion = true;
            return version;
        }

        /// <summary>The current and newest version (force: not from the cache).</summary>
        public static Task<VersionHelper> GetVersion(bool force) => VersionHelper.Get(App, force);

        /// <summary>The versions kept beside the application.</summary>
        public static Task<List<VersionHelper.VersionRecord>> GetApplicationVersions() => Task.FromResult(VersionHelper.VersionRecord.List(App.PhysicalPath));
    }
}
