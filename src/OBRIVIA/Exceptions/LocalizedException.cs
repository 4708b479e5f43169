namespace OBRIVIA.Exceptions
{
    /// <summary>
    /// An error a user can mend, with a title and a severity; its message is translated when shown.
    /// </summary>
    public class LocalizedException : Exception
    {
        public enum SeverityTypes { Info, Warning, Error, CriticalError }

        public string Title { get; set; }

        public SeverityTypes Severity { get; set; }

        public LocalizedException(string message, SeverityTypes severity = SeverityTypes.Error, string title = null, Exception inner = null) : base(message, inner)
        {
            Severity = severity;
            Title = title;
        }
    }
}
