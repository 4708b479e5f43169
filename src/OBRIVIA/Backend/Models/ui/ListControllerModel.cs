namespace OBRIVIA.Backend.Models.ui
{
    /// <summary>Requests of the ListController.</summary>
    public static class ListControllerModel
    {
        public class GetBagPage
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string AdditionalWhere { get; set; }
        }

        public class GetSearch : GetBagPage
        {
            public string ModuleName { get; set; }
            public string PageName { get; set; }
            public int Page { get; set; }
            public string OrderInfo { get; set; }
            public string Mode { get; set; }
            public string SearchId { get; set; }
            public object FilterValues { get; set; }
        }

        public class GetList : GetSearch
        {
            public string TemplateId { get; set; }
            public string ViewId { get; set; }
            public int PageSize { get; set; }
            public string PresetId { get; set; }
            public string GroupsInfo { get; set; }
            public object Defaults { get; set; }
        }

        public class GetCount
        {
            public string ObjectName { get; set; }
            public string CryptedSql { get; set; }
            public object Filters { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }

        public class GetPageList : GetCount
        {
            public int Page { get; set; }
            public int PageSize { get; set; }
            public List<object> RemoveKeys { get; set; }
        }

        public class LoadFilters
        {
            public string CollectionName { get; set; }
        }
    }
}
