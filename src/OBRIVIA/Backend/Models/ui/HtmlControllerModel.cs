using System.Collections.Generic;

namespace OBRIVIA.Backend.Models.ui
{
    public class HtmlControllerModel
    {
        public class GetHTML : DataModuleRequest
        {
            public Dictionary<string, object> Defaults { get; set; }
        }
    }
}
