using System.Reflection;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>The processes of dbo.Processes.</summary>
    public static class Process
    {
        /// <summary>Runs a process (SQL, or a static method) on an object's row with its parameters, then its NextProcessName; lastProcessName ran before it.</summary>
        public static ProcessResult ExecProcessChain(string processName, string objectName, string objectWhere, Dictionary<string, object> processParams, string lastProcessName)
        {
            var process = Find("*", processName);
            var parameters = new Dictionary<string, object>(processParams ?? new(), StringComparer.OrdinalIgnoreCase) { ["ObjectName"] = objectName, ["ObjectWhere"] = objectWhere, ["LastProcessName"] = lastProcessName };
            foreach (var param in Params(processName).Where(p => Util.IsBlank(parameters.GetValueOrDefault(p["ParamName"].ToString()))))
                parameters[param["ParamName"].ToString()] = Convert.ToInt32(param["Required"]) == 1 && param["DefaultValue"] == null
                    ? throw new LocalizedException($"Parameter {param["ParamName"]} is required") : param["DefaultValue"];
            object data;
            if (process["TypeId"].ToString() == "class")
            {
                var method = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(process["ClassName"].ToString())).FirstOrDefault(t => t != null)?.GetMethod(process["MethodName"].ToString(), BindingFlags.Public | BindingFlags.Static)
                    ?? throw new LocalizedException($"Method {process["ClassName"]}.{process["MethodName"]} not found");
                data = method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Select(p => parameters.GetValueOrDefault(p.Name) is object value
                    ? (p.ParameterType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, Nullable.GetUnderlyingType(p.ParameterType) ?? p.ParameterType))
                    : p.HasDefaultValue ? p.DefaultValue : null).ToArray(), null);
            }
            else
            {
                string connObject = process["ObjectName"]?.ToString() ?? objectName;
                using var dataManager = new DataManager(string.IsNullOrEmpty(connObject) ? "DataConnectionString" : EntityCollection.GetDefinition(connObject)["ConnStringId"]?.ToString());
                data = dataManager.Rows(Module.Fill(process["SQL"]?.ToString(), Module.CurrentRow(objectName, objectWhere), true), parameters);
            }
            var result = data as ProcessResult ?? new ProcessResult { Success = true, Message = process["Descrip"]?.ToString(), Data = data };
            return result.Success && !Util.IsBlank(process["NextProcessName"])
                ? ExecProcessChain(process["NextProcessName"].ToString(), objectName, objectWhere, processParams, processName) : result;
        }

        /// <summary>The message for a process that failed.</summary>
        public static string GetMessageException(string processName, Exception ex)
            => $"{new Translator().Translate("Error executing process")} {processName}: {ex.Message}";

        /// <summary>A process's description and its parameters (dbo.ProcessParams).</summary>
        public static Dictionary<string, object> GetProcessInfoByName(string processName)
        {
            var info = Find("ProcessName, Descrip, TypeId, ObjectName", processName);
            info["Params"] = Params(processName);
            return info;
        }

        private static Dictionary<string, object> Find(string fields, string processName)
            => SQLUtilities.GetRows($"SELECT {fields} FROM dbo.Processes WHERE ProcessName = @processName", parameters: new { processName }).FirstOrDefault()
                ?? throw new LocalizedException($"Process {processName} not found");

        private static List<Dictionary<string, object>> Params(string processName)
            => SQLUtilities.GetRows("SELECT ParamName, Descrip, Type, Required, DefaultValue FROM dbo.ProcessParams WHERE ProcessName = @processName ORDER BY OrderNum", parameters: new { processName });
    }

    /// <summary>What a process answers.</summary>
    public class ProcessResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
    }
}
