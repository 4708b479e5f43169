using System.Collections.Generic;
using System.Reflection;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>
    /// The processes of dbo.Processes.
    /// </summary>
    public static class Process
    {
        /// <summary>
        /// Runs a process on an object's row with its parameters, then the process it chains to (NextProcessName);
        /// lastProcessName is the process that ran before it in a chain.
        /// </summary>
        public static ProcessResult ExecProcessChain(string processName, string objectName, string objectWhere, Dictionary<string, object> processParams, string lastProcessName)
        {
            var process = SQLUtilities.GetRows("SELECT * FROM dbo.Processes WHERE ProcessName = @processName", parameters: new { processName }).FirstOrDefault()
                ?? throw new LocalizedException($"Process {processName} not found");
            var parameters = new Dictionary<string, object>(processParams ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            foreach (var param in SQLUtilities.GetRows("SELECT ParamName, Required, DefaultValue FROM dbo.ProcessParams WHERE ProcessName = @processName", parameters: new { processName }))
            {
                string name = param["ParamName"].ToString();
                if (!Util.IsBlank(parameters.GetValueOrDefault(name))) continue;
                if (Convert.ToInt32(param["Required"]) == 1 && param["DefaultValue"] == null) throw new LocalizedException($"Parameter {name} is required");
                parameters[name] = param["DefaultValue"];
            }
            parameters["ObjectName"] = objectName;
            parameters["ObjectWhere"] = objectWhere;
            parameters["LastProcessName"] = lastProcessName;

            ProcessResult result;
            if (process["TypeId"].ToString() == "class")
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(process["ClassName"].ToString())).FirstOrDefault(t => t != null)
                    ?? throw new LocalizedException($"Class {process["ClassName"]} not found");
                var method = type.GetMethod(process["MethodName"].ToString(), BindingFlags.Public | BindingFlags.Static)
                    ?? throw new LocalizedException($"Method {process["MethodName"]} not found");
                var args = method.GetParameters().Select(p => parameters.GetValueOrDefault(p.Name) is object value
                    ? (p.ParameterType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, Nullable.GetUnderlyingType(p.ParameterType) ?? p.ParameterType))
                    : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
                object data = method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, args, null);
                result = data as ProcessResult ?? new ProcessResult { Success = true, Message = process["Descrip"]?.ToString(), Data = data };
            }
            else
            {
                string connObject = process["ObjectName"]?.ToString() ?? objectName;
                using var dataManager = new DataManager(string.IsNullOrEmpty(connObject) ? "DataConnectionString" : EntityCollection.GetDefinition(connObject)["ConnStringId"]?.ToString());
                var rows = dataManager.Rows(Module.Fill(process["SQL"]?.ToString(), Module.CurrentRow(objectName, objectWhere), true), parameters);
                result = new ProcessResult { Success = true, Message = process["Descrip"]?.ToString(), Data = rows };
            }
            return result.Success && !Util.IsBlank(process["NextProcessName"])
                ? ExecProcessChain(process["NextProcessName"].ToString(), objectName, objectWhere, processParams, processName) : result;
        }

        /// <summary>
        /// The message for a process that failed.
        /// </summary>
        public static string GetMessageException(string processName, Exception ex)
            => $"{new Translator().Translate("Error executing process")} {processName}: {ex.Message}";

        /// <summary>
        /// A process's description and its parameters (dbo.ProcessParams).
        /// </summary>
        public static Dictionary<string, object> GetProcessInfoByName(string processName)
        {
            var info = SQLUtilities.GetRows("SELECT ProcessName, Descrip, TypeId, ObjectName FROM dbo.Processes WHERE ProcessName = @processName", parameters: new { processName }).FirstOrDefault()
                ?? throw new LocalizedException($"Process {processName} not found");
            info["Params"] = SQLUtilities.GetRows("SELECT ParamName, Descrip, Type, Required, DefaultValue FROM dbo.ProcessParams WHERE ProcessName = @processName ORDER BY OrderNum", parameters: new { processName });
            return info;
        }
    }

    /// <summary>
    /// What a process answers.
    /// </summary>
    public class ProcessResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
    }
}
