using System.Collections.Generic;

namespace OBRIVIA.UI
{
    /// <summary>
    /// The processes of dbo.Processes.
    /// </summary>
    public static class Process
    {
        /// <summary>
        /// Runs a process on an object's row with its parameters; lastProcessName is the process that ran before it in a chain.
        /// </summary>
        public static ProcessResult ExecProcessChain(string processName, string objectName, string objectWhere, Dictionary<string, object> processParams, string lastProcessName)
            => throw new NotImplementedException();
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
