namespace OBRIVIA.Models
{
    public enum EajaxExceptionType { Error, Security, Warning }

    /// <summary>
    /// An error as the client gets it.
    /// </summary>
    public class AjaxErrorData
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string InnerMessage { get; set; }
        public EajaxExceptionType Msgtype { get; set; } = EajaxExceptionType.Error;
    }
}
