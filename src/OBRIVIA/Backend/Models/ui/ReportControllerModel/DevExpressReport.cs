namespace OBRIVIA.Backend.Models.ui.ReportControllerModel
{
    /// <summary>
    /// A DevExpress report's name and layout.
    /// </summary>
    public class DevExpressReport
    {
        public string ReportName { get; set; }
        public byte[] Layout { get; set; }
    }
}
