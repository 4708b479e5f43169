namespace OBRIVIA.Backend.Models.ui
{
    public class TimelineControllerModel
    {
        public class GetTimeline : DataModuleRequest
        {
            public string SearchId { get; set; }
            public object FilterValues { get; set; }
        }
    }
}
