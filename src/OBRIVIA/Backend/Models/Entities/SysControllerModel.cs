namespace OBRIVIA.Backend.Models.Entities
{
    /// <summary>The requests of SysController.</summary>
    public class SysControllerModel
    {
        public class ObjectRequest
        {
            public string ObjectName { get; set; }
        }

        public class createObject
        {
            public Dictionary<string, object> StoredParams { get; set; }
        }

        public class updateObject : createObject { }

        public class getSubqueriesColumns
        {
            public Dictionary<string, string> subqueries { get; set; }
            public string connStringId { get; set; }
        }

        public class setSkinCacheVars : saveSkinCacheVars
        {
            public Dictionary<string, string> VarValues { get; set; }
        }

        public class saveSkinCacheVars
        {
            public string SkinId { get; set; }
        }

        public class SearchObjects : ObjectRequest
        {
            public string FindString { get; set; }
            public bool EnableCount { get; set; }
        }

        public class saveUserSearchSettingsOrder
        {
            public List<string> OrderedObjects { get; set; }
        }

        public class saveUserSearchSettingsCheck
        {
            public string SearchId { get; set; }
            public bool Checked { get; set; }
        }

        public class AreParents
        {
            public string ObjectName1 { get; set; }
            public string ObjectName2 { get; set; }
        }

        public class getRelatedObjetsAndProps : ObjectRequest { }

        public class getFilters : ObjectRequest { }

        public class getView : ObjectRequest
        {
            public string ViewName { get; set; }
        }

        public class saveView : getView
        {
            public string Mode { get; set; }
            public List<string> Properties { get; set; }
            public string SQL { get; set; }
        }

        public class validateView : ObjectRequest
        {
            public string SQL { get; set; }
        }

        public class testView : validateView { }

        public class saveFilter : ObjectRequest
        {
            public string SearchId { get; set; }
            public string FilterName { get; set; }
            public string Type { get; set; }
            public bool Generic { get; set; }
            public object Properties { get; set; }
        }

        public class updateChanges
        {
            public string version { get; set; }
            public List<string> changes { get; set; }
        }

        public class IsObserverModule : ObjectRequest
        {
            public string UserId { get; set; }
            public string ModuleName { get; set; }
            public string ObjectWhere { get; set; }
        }
    }
}
