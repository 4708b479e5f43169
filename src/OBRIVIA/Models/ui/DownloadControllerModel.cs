namespace OBRIVIA.Models.ui
{
    public class DownloadControllerModel
    {
        /// <summary>
        /// A download: its token (id), mode "view" to view it, onZoom for a thumbnail of size "WxH".
        /// </summary>
        public class DownloadParams
        {
            public string id { get; set; }
            public string mode { get; set; }
            public bool? onZoom { get; set; }
            public string size { get; set; }
        }
    }
}
