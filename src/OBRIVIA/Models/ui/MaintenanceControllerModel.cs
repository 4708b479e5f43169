namespace OBRIVIA.Models.ui
{
    public class DataModel
    {
        public string ConnStringId { get; set; }
        public string PackageId { get; set; }
        public string NugetUrl { get; set; }
        public string CurrentVersion { get; set; }
        public string NewVersion { get; set; }
        public bool UpdateAvailable => NewVersion != null && (CurrentVersion == null || Version.Parse(NewVersion.Split('-')[0]) > Version.Parse(CurrentVersion.Split('-')[0]));
    }

    public class MaintenanceControllerModel
    {
        public class MaintenanceStatusResponse
        {
            public bool Enabled { get; set; }
        }
    }
}
