namespace OBRIVIA.Models.Identity
{
    /// <summary>
    /// A role of the application (dbo.Roles).
    /// </summary>
    public class ApplicationRole
    {
        public string RoleId { get; set; }
        public string Descrip { get; set; }
        public bool IsAdmin { get; set; }
    }
}
