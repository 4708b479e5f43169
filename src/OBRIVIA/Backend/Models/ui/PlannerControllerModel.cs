namespace OBRIVIA.Backend.Models.ui
{
    public class PlannerControllerModel
    {
        public class GetPlanner : BoardRequest
        {
            public string PageName { get; set; }
            public string GroupsFilter { get; set; }
            public string DraggableFilter { get; set; }
            public DateTime PlannerInitDate { get; set; }
            public string PlannerInitMode { get; set; }
            public object FilterValues { get; set; }
            public string SearchId { get; set; }
            public bool TimeMode { get; set; }
            public object Defaults { get; set; }
        }

        /// <summary>
        /// One cell: the planner module (PlannerModeId), the day and the group's id.
        /// </summary>
        public class GetCellCards
        {
            public string PlannerModeId { get; set; }
            public DateTime CellDay { get; set; }
            public string CellRowId { get; set; }
        }

        public class GetDraggableCards
        {
            public string ModeCardId { get; set; }
            public string GroupFilter { get; set; }
            public object Defaults { get; set; }
        }
    }
}
