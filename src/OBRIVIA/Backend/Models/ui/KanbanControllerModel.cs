namespace OBRIVIA.Backend.Models.ui
{
    /// <summary>
    /// The current object and row, the module and an additional where, shared by the board requests.
    /// </summary>
    public class BoardRequest
    {
        public string ObjectName { get; set; }
        public string ObjectWhere { get; set; }
        public string ModuleName { get; set; }
        public string AdditionalWhere { get; set; }
    }

    public class KanbanControllerModel
    {
        public class GetKanban : BoardRequest
        {
            public string searchId { get; set; }
            public object filterValues { get; set; }
        }

        public class GetKanbanColumn : GetKanban
        {
            public string ColumnId { get; set; }
        }
    }
}
