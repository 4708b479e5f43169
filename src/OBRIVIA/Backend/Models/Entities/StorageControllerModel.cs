using System.Collections.Generic;

namespace OBRIVIA.Backend.Models.Entities.StorageControllerModel
{
    /// <summary>
    /// The key/value pairs to keep for the current user.
    /// </summary>
    public class Save
    {
        public Dictionary<string, string> Properties { get; set; }
    }
}
