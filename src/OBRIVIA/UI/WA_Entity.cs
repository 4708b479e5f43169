using System.Data;
using System.Text.Json;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>The Web API (/webapi/...), within the user's rights.</summary>
    public static class WA_Entity
    {
        /// <summary>A page (from 0) of the rows the filter picks; isDefined: defined properties only; withDescrips: their descriptions.</summary>
        public static object GetCollection(string objectName, string filter, int page, int pagesize, string orderBy, bool withDescrips, bool isDefined)
        {
            var definition = Check(objectName, "CanView");
            var properties = Properties(objectName);
            string fields = isDefined && properties.Count > 0 ? string.Join(",", properties.Select(p => p["PropertyName"])) : "*";
            return new
            {
                Rows = Page(definition, $"SELECT {fields} FROM {definition["TableName"]}", filter, page, pagesize, orderBy),
                Descrips = withDescrips ? properties.ToDictionary(p => p["PropertyName"].ToString(), p => p["Descrip"]) : null
            };
        }

        /// <summary>The object's definition and properties.</summary>
        public static object GetEntitySchema(string objectName)
        {
            var definition = Check(objectName, "CanView");
            return new { ObjectName = objectName, Descrip = definition["Descrip"], KeyFields = definition["KeyFields"], Properties = Properties(objectName) };
        }

        /// <summary>The columns of an object's view (dbo.ObjectViews).</summary>
        public static object GetViewSchema(string objectName, string viewName)
        {
            using var dataManager = new DataManager(Check(objectName, "CanView")["ConnStringId"]?.ToString());
            var view = Sys.GetView(objectName, viewName);
            var table = dataManager.DataTable($"SELECT * FROM ({Module.Fill(view["SQL"].ToString(), null, true)}) AS r LIMIT 0");
            return new { ViewName = viewName, Descrip = view["Descrip"], Columns = table.Columns.Cast<DataColumn>().Select(c => new { Name = c.ColumnName, Type = c.DataType.Name }) };
        }

        /// <summary>A page of an object's view rows.</summary>
        public static List<Dictionary<string, object>> GetView(string objectName, string viewName, string filter, int page, int pagesize, string orderBy)
            => Page(Check(objectName, "CanView"), Module.Fill(Sys.GetView(objectName, viewName)["SQL"].ToString(), null, true), filter, page, pagesize, orderBy);

        /// <summary>One row, by its key (Id) or by a filter.</summary>
        public static Dictionary<string, object> GetEntity(string objectName, string id, string filter) => Entity(objectName, "CanView", id, filter).Values;

        /// <summary>Inserts a row; a missing required property throws MissingFieldException.</summary>
        public static Dictionary<string, object> InsertEntity(string objectName, JObject row)
        {
            Check(objectName, "CanInsert");
            var values = Values(row);
            var missing = Properties(objectName).FirstOrDefault(p => Convert.ToInt32(p["Required"]) == 1 && Util.IsBlank(values.GetValueOrDefault(p["PropertyName"].ToString())));
            if (missing != null) throw new MissingFieldException($"{missing["PropertyName"]} is required");
            var entity = new EntityObject(objectName, values);
            entity.Insert();
            return entity.Values;
        }

        /// <summary>Updates a row, by its key (Id) or by a filter.</summary>
        public static Dictionary<string, object> UpdateEntity(string objectName, JObject row, string id, string filter)
        {
            var entity = Entity(objectName, "CanUpdate", id, filter);
            foreach (var pair in Values(row)) entity[pair.Key] = pair.Value;
            entity.Update();
            return entity.Values;
        }

        /// <summary>Deletes a row, by its key (Id) or by a filter.</summary>
        public static Dictionary<string, object> DeleteEntity(string objectName, string id, string filter)
        {
            var entity = Entity(objectName, "CanDelete", id, filter);
            entity.Delete();
            return entity.Values;
        }

        /// <summary>Runs a process with the body as parameters, on the object's row picked by Id or filter.</summary>
        public static ProcessResult ExecProcess(string processName, JObject row, string objectName, string id, string filter)
            => Security.HasRight("process", processName, "CanExecute")
                ? Process.ExecProcessChain(processName, objectName, string.IsNullOrEmpty(objectName) ? null : Where(objectName, id, filter), Values(row), null)
                : throw new UnauthorizedAccessException($"No right to execute {processName}");

        /// <summary>Who is signed in: user, role, culture.</summary>
        public static UserSecurity GetCurrentContext() => GlobalVars.ConfToken.UserSecurity;

        /// <summary>Logs the arguments that match the black or grey list, as the UI's Sentinel does.</summary>
        public static void LogBlackListErrors(string method, IDictionary<string, object> arguments)
        {
            var user = GlobalVars.ConfToken.UserSecurity;
            foreach (var (listName, severity) in new[] { ("BlackList", Sentinel.eErrorSeverity.ESCritical), ("GreyList", Sentinel.eErrorSeverity.ESWarning) })
            {
                var list = new BlackList(listName);
                if (!list.Check(method, arguments)) Sentinel.logBlackListErrors(method, arguments, severity, user.UserName, user.UserId, list.LastError);
            }
        }

        /// <summary>Logs the start of a call (object sysWebApiLog).</summary>
        public static EntityObject LogWebApi(IDictionary<string, object> arguments, string path, string method)
        {
            var log = new EntityObject("sysWebApiLog", new Dictionary<string, object> { ["Path"] = path, ["Method"] = method, ["Arguments"] = JsonSerializer.Serialize(arguments),
                ["UserName"] = GlobalVars.ConfToken.UserSecurity.UserName, ["StartTimeStamp"] = DateTime.Now });
            log.Insert();
            return log;
        }

        /// <summary>Completes a call's row of the web API log.</summary>
        public static void UpdateWebApiLog(EntityObject webApiLog) => webApiLog.Update();

        /// <summary>An object's properties that are columns (name, description, type, required).</summary>
        public static List<Dictionary<string, object>> Properties(string objectName)
            => SQLUtilities.GetRows("SELECT PropertyName, Descrip, Type, Required FROM dbo.ObjectProperties WHERE ObjectName = @objectName AND Detached = 0 AND Type NOT IN ('separator', 'placeholder') ORDER BY OrderNum", parameters: new { objectName });

        private static Dictionary<string, object> Check(string objectName, string right)
            => Security.HasRight("object", objectName, right) ? EntityCollection.GetDefinition(objectName) : throw new UnauthorizedAccessException($"No right {right} on {objectName}");

        private static List<Dictionary<string, object>> Page(Dictionary<string, object> definition, string sql, string filter, int page, int pagesize, string orderBy)
        {
            using var dataManager = new DataManager(definition["ConnStringId"]?.ToString());
            return dataManager.Rows($"SELECT * FROM ({sql}) AS r" + (string.IsNullOrWhiteSpace(filter) ? "" : $" WHERE {List.Condition(filter)}")
                + (string.IsNullOrWhiteSpace(orderBy) ? "" : $" ORDER BY {List.Id(orderBy, true)}") + (pagesize > 0 ? $" LIMIT {pagesize} OFFSET {Math.Max(page, 0) * pagesize}" : ""));
        }

        private static string Where(string objectName, string id, string filter)
            => string.IsNullOrEmpty(id) ? List.Condition(filter) : $"{EntityCollection.GetDefinition(objectName)["KeyFields"].ToString().Split(',')[0]} = '{id.Replace("'", "''")}'";

        private static EntityObject Entity(string objectName, string right, string id, string filter)
            => new EntityObject(Check(objectName, right)["ObjectName"].ToString(), Where(objectName, id, filter) is string where && where.Trim() != "" ? where : throw new LocalizedException("An Id or a filter is required"));

        private static Dictionary<string, object> Values(JObject row)
        {
            var values = new Dictionary<string, object>(row?.ToObject<Dictionary<string, object>>() ?? new(), StringComparer.OrdinalIgnoreCase);
            return values.Keys.All(k => Regex.IsMatch(k, @"^\w+$")) ? values : throw new LocalizedException("Invalid field name");
        }
    }
}
