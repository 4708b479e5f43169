namespace OBRIVIA.Backend.Models.ui.SchedulerControllerModel
{
    public class GetSchedulerTemplate
    {
        public string ModuleName { get; set; }
    }

    public class GetSchedulerConfig
    {
        public string Scheduler { get; set; }
    }

    /// <summary>
    /// An object's events in [Start, End); the other properties name its fields (see Scheduler.GetSchedulerResult).
    /// </summary>
    public class GetSchedulerResult
    {
        public string ObjectName { get; set; }
        public string ViewName { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Duration { get; set; }
        public string DescripTemplate { get; set; }
        public string Keys { get; set; }
        public string Color { get; set; }
        public string UserIdField { get; set; }
        public string Filter { get; set; }
        public string TextColor { get; set; }
        public string AdditionalWhere { get; set; }
        public bool TokenDefault { get; set; }
        public string AllDayField { get; set; }
    }
}
