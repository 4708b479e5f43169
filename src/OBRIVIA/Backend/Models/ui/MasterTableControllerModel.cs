namespace OBRIVIA.Backend.Models.ui
{
    /// <summary>Requests of the MasterTableController.</summary>
    public static class MasterTableControllerModel
    {
        public class GetSettings
        {
            public string TableName { get; set; }
        }

        public class GetTableData : GetSettings { }

        public class Insert : GetSettings
        {
            public object values { get; set; }
        }

        public class Update : Insert
        {
            public object keys { get; set; }
        }

        public class Delete : GetSettings
        {
            public object keys { get; set; }
        }
    }
}
