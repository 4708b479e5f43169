namespace OBRIVIA.Backend.Models.ui
{
    public class SchedulerYearControllerModel
    {
        public class GetSchedulerHolidays
        {
            public string ModuleName { get; set; }
            public DateTime Init { get; set; }
            public DateTime End { get; set; }
        }

        public class GetSchedulerYearConfig : SchedulerViewControllerModel.GetSchedulerViewConfig
        {
            public string Filter { get; set; }
        }

        public class GetSchedulerCombo
        {
            public string ModuleName { get; set; }
        }
    }
}
