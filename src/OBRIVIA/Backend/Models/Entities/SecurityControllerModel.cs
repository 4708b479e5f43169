namespace OBRIVIA.Backend.Models.Entities.SecurityControllerModel
{
    /// <summary>
    /// The keys of a permission: type (object, process, report, page, module) and up to three keys.
    /// </summary>
    public class getObjectKey
    {
        public string SecurityType { get; set; }
        public string SecurityKey { get; set; }
        public string SecurityKey2 { get; set; }
        public string SecurityKey3 { get; set; }
    }

    /// <summary>
    /// One permission (SecurityItem = SecurityItemValue) of a role or user (SecurityId).
    /// </summary>
    public class SetSecurity : getObjectKey
    {
        public string SecurityItem { get; set; }
        public bool SecurityItemValue { get; set; }
        public string SecurityId { get; set; }
    }
}
