using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Easy line module: the points of a line (label and value of each row).
    /// </summary>
    public static class EasyLine
    {
        public class GetHTMLModel
        {
            public string Title { get; set; }
            public JsonObject Settings { get; set; }
            public List<ModuleData.Point> Points { get; set; }
        }

        public static GetHTMLModel GetHTML(string objectName, string objectWhere, string moduleName, string pageName)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName);
            return new GetHTMLModel { Title = data.Title, Settings = data.Module.Settings, Points = data.Points };
        }
    }
}
