namespace OBRIVIA.Backend.Models.ui
{
    /// <summary>Requests of the EditController.</summary>
    public static class EditControllerModel
    {
        public class GetEditConfig
        {
            public string ObjectName { get; set; }
        }

        public class GetNewProperties : GetEditConfig { }

        public class GetPropertyBasicConfig : GetEditConfig
        {
            public string PropertyName { get; set; }
        }

        public class GetProcessParamsTemplate : GetEditConfig
        {
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public object Defaults { get; set; }
            public string ProcessName { get; set; }
        }

        public class GetReportParamsTemplate : GetProcessParamsTemplate
        {
            public string ReportName { get; set; }
        }

        public class GetEditTemplate : GetProcessParamsTemplate
        {
            public string TemplateId { get; set; }
            public bool Clone { get; set; }
        }

        public class GetComboData : GetPropertyBasicConfig
        {
            public string Mode { get; set; }
            public string CryptedSql { get; set; }
            public string CryptedFilter { get; set; }
            public object Value { get; set; }
            public int Page { get; set; }
            public string AdditionalWhere { get; set; }
        }

        public class GetComboText : GetComboData
        {
            public string SQLValueField { get; set; }
        }

        public class GetComboTextByView : GetEditConfig
        {
            public string ViewName { get; set; }
            public string ValueField { get; set; }
            public object Value { get; set; }
        }

        public class GetComboDataView : GetComboTextByView
        {
            public string DisplayField { get; set; }
            public int Page { get; set; }
            public int PageSize { get; set; }
            public string AdditionalWhere { get; set; }
            public string SQLFilter { get; set; }
            public string CnnString { get; set; }
            public bool HasSecurityObject { get; set; }
        }

        public class PropertyLayout : GetPropertyBasicConfig
        {
            public int PositionX { get; set; }
            public int PositionY { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class ResizeProperties
        {
            public string Mode { get; set; }
            public List<PropertyLayout> Properties { get; set; }
        }

        public class InsertSeparator
        {
            public string Mode { get; set; }
            public string Name { get; set; }
            public string PropertyName { get; set; }
            public bool Above { get; set; }
        }

        public class InsertPlaceHolder : InsertSeparator { }

        public class AddNewFields : GetEditConfig
        {
            public string FieldName { get; set; }
            public string FieldType { get; set; }
            public string TableName { get; set; }
        }

        public class AddNewDetachedProperty : GetPropertyBasicConfig
        {
            public string PropertyLabel { get; set; }
        }

        public class NewProperty
        {
            public string PropertyName { get; set; }
            public string Descrip { get; set; }
            public string Type { get; set; }
        }

        public class AddNewProperties : GetEditConfig
        {
            public List<NewProperty> Properties { get; set; }
        }

        public class ObjectRowDependency : GetEditConfig
        {
            public string RowId { get; set; }
            public object Properties { get; set; }
        }

        public class ProcessAllListDependencies
        {
            public List<ObjectRowDependency> ObjectRowDependency { get; set; }
        }

        public class ProcessFilterDependencies : GetPropertyBasicConfig
        {
            public string SearchId { get; set; }
            public string PropertyObjectName { get; set; }
            public object Properties { get; set; }
        }

        public class SaveFilterDependenciesConfig : GetPropertyBasicConfig
        {
            public string SearchId { get; set; }
            public object Dependencies { get; set; }
        }

        public class GetProcessParamsConfig
        {
            public string ProcessName { get; set; }
        }

        public class GetReportParamsConfig
        {
            public string ReportName { get; set; }
        }

        public class ProcessDependencies : GetPropertyBasicConfig
        {
            public string ProcessName { get; set; }
            public string ReportName { get; set; }
            public object Properties { get; set; }
        }

        public class ValidateProperty : ProcessDependencies { }

        public class ProcessAllDependencies : ProcessDependencies
        {
            public bool IsNew { get; set; }
            public bool IsView { get; set; }
        }

        public class SaveDependenciesConfig : ProcessDependencies
        {
            public object Dependencies { get; set; }
        }
    }
}
