using System.Text.Json.Nodes;

namespace OBRIVIA.Backend.Models.ui.SchedulerViewControllerModel
{
    public class GetSchedulerConfig
    {
        public string ModuleName { get; set; }
    }

    public class GetSchedulerViewConfig
    {
        public string ObjName { get; set; }
        public string ObjectWhere { get; set; }
        public string ModuleName { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string AdditionalWhere { get; set; }
        public JsonObject SchedulerConfig { get; set; }
    }
}
