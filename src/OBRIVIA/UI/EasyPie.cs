namespace OBRIVIA.UI
{
    /// <summary>
    /// Easy pie module: a value and its percentage of a total (the first two columns of the first row; the total 100 when absent).
    /// </summary>
    public static class EasyPie
    {
        public class GetHTMLModel
        {
            public string Title { get; set; }
            public string Html { get; set; }
            public decimal Value { get; set; }
            public decimal Percentage { get; set; }
        }

        public static GetHTMLModel GetHTML(string objectName, string objectWhere, string moduleName, string pageName)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName);
            decimal value = Convert.ToDecimal(data.Column(0).FirstOrDefault()), total = Convert.ToDecimal(data.Column(1).FirstOrDefault() ?? 100);
            return new GetHTMLModel { Title = data.Title, Html = data.Rows.Count == 0 ? "" : data.Render(data.Rows[0]), Value = value, Percentage = total == 0 ? 0 : Math.Round(value * 100 / total, 2) };
        }
    }
}
