using System.Text.Json.Nodes;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>Pages with their modules, help texts, external applications and module viewers.</summary>
    public static class Page
    {
        private const string ModuleFields = "SELECT m.ModuleName, m.TypeId, m.ObjectName, m.Title";

        /// <summary>A page by name with its modules' positions; titles filled from the current row.</summary>
        public static Dictionary<string, object> GetPageByName(string pageName, string objectName, string objectWhere)
        {
            var page = PageRow(pageName);
            var row = Module.CurrentRow(string.IsNullOrEmpty(objectName) ? page["ObjectName"]?.ToString() : objectName, objectWhere);
            page["Title"] = Module.Fill(page["Title"]?.ToString(), row);
            page["Modules"] = Titled(SQLUtilities.GetRows(ModuleFields + ", pm.Position, pm.OrderNum FROM dbo.PageModules pm JOIN dbo.Modules m ON m.ModuleName = pm.ModuleName WHERE pm.PageName = @pageName ORDER BY pm.Position, pm.OrderNum",
                parameters: new { pageName }), row);
            return page;
        }

        /// <summary>An object's page of a type; a clone gets the edit page and the row's values but keys.</summary>
        public static Dictionary<string, object> GetPageByObject(string strType, string objectName, string objectWhere, bool isClone)
        {
            var page = GetPageByName(PageRow(null, isClone ? "edit" : strType, objectName)["PageName"].ToString(), objectName, objectWhere);
            if (isClone)
            {
                var copy = new EntityObject(objectName, objectWhere);
                page["CloneValues"] = copy.Values.Where(v => !copy.KeyFields.Contains(v.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(v => v.Key, v => v.Value);
            }
            return page;
        }

        /// <summary>The page's Defaults a new object starts with, filled from the current row and the user.</summary>
        public static Dictionary<string, object> GetPageObjectDefaults(string strType, string objectName, string objectWhere)
        {
            string defaults = PageRow(null, strType, objectName)["Defaults"]?.ToString();
            var row = Module.CurrentRow(objectName, objectWhere);
            return (string.IsNullOrEmpty(defaults) ? new JsonObject() : JsonNode.Parse(defaults).AsObject())
                .ToDictionary(v => v.Key, v => (object)Module.Fill(v.Value?.ToString(), row));
        }

        /// <summary>The modules of the page's object (or none) not yet on the page.</summary>
        public static List<Dictionary<string, object>> GetModuleManagerModules(string pageName)
            => SQLUtilities.GetRows(ModuleFields + " FROM dbo.Modules m WHERE (m.ObjectName IS NULL OR m.ObjectName = @objectName) AND m.ModuleName NOT IN (SELECT ModuleName FROM dbo.PageModules WHERE PageName = @pageName) ORDER BY m.ModuleName",
                parameters: new { pageName, objectName = PageRow(pageName)["ObjectName"]?.ToString() ?? "" });

        /// <summary>A tab module's modules (Settings' "Modules"), titles filled from the current row.</summary>
        public static List<Dictionary<string, object>> GetPageTabModules(string objectName, string objectWhere, string moduleName)
        {
            string[] names = new Module(moduleName).Settings["Modules"]?.AsArray().Select(n => n.ToString()).ToArray() ?? [];
            return Titled(SQLUtilities.GetRows(ModuleFields + " FROM dbo.Modules m WHERE m.ModuleName = ANY(@names) ORDER BY array_position(@names, m.ModuleName::text)", parameters: new { names }),
                Module.CurrentRow(objectName, objectWhere));
        }

        /// <summary>Saves a page's layout and its modules' positions; answers the page.</summary>
        public static Dictionary<string, object> SavePageConfig(string pageName, string layoutName, string objectName, List<PageControllerModel.PageModule> modules)
        {
            if (SQLUtilities.ExecuteNonQuery("UPDATE dbo.Pages SET LayoutName = COALESCE(@layoutName, LayoutName), ObjectName = COALESCE(@objectName, ObjectName) WHERE PageName = @pageName",
                parameters: new { pageName, layoutName, objectName }) == 0) throw new LocalizedException($"Page {pageName} not found");
            if (modules != null)
                SQLUtilities.ExecuteNonQuery("DELETE FROM dbo.PageModules WHERE PageName = @pageName; INSERT INTO dbo.PageModules SELECT @pageName, m->>'ModuleName', m->>'Position', (m->>'OrderNum')::int"
                    + " FROM json_array_elements(@modules::json) m", parameters: new { pageName, modules = System.Text.Json.JsonSerializer.Serialize(modules) });
            return GetPageByName(pageName, null, null);
        }

        /// <summary>A help text by id in the user's language (else in en-US, else any).</summary>
        public static Dictionary<string, object> GetHelpById(string helpId, string userLang)
            => SQLUtilities.GetRows("SELECT * FROM dbo.HelpTexts WHERE HelpId = @helpId ORDER BY CultureId = @lang DESC, CultureId = 'en-US' DESC LIMIT 1",
                parameters: new { helpId, lang = userLang ?? GlobalVars.ConfToken.UserSecurity.CultureId ?? "" }).FirstOrDefault()
                ?? throw new LocalizedException($"Help {helpId} not found");

        /// <summary>An external application's sign-in details for the current user (its row, else everyone's).</summary>
        public static Dictionary<string, object> GetExternalAuth(string appName)
        {
            var auth = SQLUtilities.GetRows("SELECT AppName, Url, LoginName, Password FROM dbo.ExternalApps WHERE AppName = @appName AND (UserId = @userId OR UserId IS NULL) ORDER BY UserId NULLS LAST LIMIT 1",
                parameters: new { appName, userId = GlobalVars.ConfToken.UserSecurity.UserId ?? "" }).FirstOrDefault()
                ?? throw new LocalizedException($"External application {appName} not found");
            auth["LoginName"] = Module.Fill(auth["LoginName"]?.ToString(), null);
            return auth;
        }

        /// <summary>Adds (or removes) a viewer (default: current user) of a module's object; answers the viewers.</summary>
        public static object GetSetModuleViewers(string userId, string moduleName, string objectName, string objectWhere, bool removeElement)
        {
            new Module(moduleName);
            var key = new { moduleName, objectName = objectName ?? "", objectWhere = objectWhere ?? "", userId = string.IsNullOrEmpty(userId) ? GlobalVars.ConfToken.UserSecurity.UserId : userId };
            SQLUtilities.ExecuteNonQuery(removeElement ? "DELETE FROM dbo.ModuleViewers WHERE ModuleName = @moduleName AND ObjectName = @objectName AND ObjectWhere = @objectWhere AND UserId = @userId"
                : "INSERT INTO dbo.ModuleViewers (ModuleName, ObjectName, ObjectWhere, UserId) VALUES (@moduleName, @objectName, @objectWhere, @userId) ON CONFLICT (ModuleName, ObjectName, ObjectWhere, UserId) DO UPDATE SET ViewDate = now()",
                parameters: key);
            return SQLUtilities.GetRows("SELECT v.UserId, u.UserName, v.ViewDate FROM dbo.ModuleViewers v LEFT JOIN dbo.AspNetUsers u ON u.Id = v.UserId WHERE v.ModuleName = @moduleName AND v.ObjectName = @objectName AND v.ObjectWhere = @objectWhere ORDER BY v.ViewDate",
                parameters: key);
        }

        private static Dictionary<string, object> PageRow(string pageName, string strType = null, string objectName = null)
            => SQLUtilities.GetRows("SELECT * FROM dbo.Pages WHERE PageName = @pageName OR ObjectName = @objectName AND TypeId = @strType ORDER BY PageName LIMIT 1",
                parameters: new { pageName, strType, objectName }).FirstOrDefault() ?? throw new LocalizedException($"Page {pageName ?? strType + " of " + objectName} not found");

        private static List<Dictionary<string, object>> Titled(List<Dictionary<string, object>> modules, Dictionary<string, object> row)
        {
            modules.ForEach(m => m["Title"] = Module.Fill(m["Title"]?.ToString(), row));
            return modules;
        }
    }
}
