using System.Collections.Generic;

namespace OBRIVIA.Backend.Models.Entities.ProcessControllerModel
{
    /// <summary>
    /// A process to run on an object's row.
    /// </summary>
    public class execProcessByName
    {
        public string ProcessName { get; set; }
        public string ObjectName { get; set; }
        public string ObjectWhere { get; set; }
        public Dictionary<string, object> ProcessParams { get; set; }
        public string LastProcessName { get; set; }
    }

    /// <summary>
    /// A process whose description and parameters are asked.
    /// </summary>
    public class getProcessInfoByName
    {
        public string ProcessName { get; set; }
    }
}
