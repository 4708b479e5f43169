// Stand-in for the logging aspect of PostSharp (PostSharp.Patterns.Diagnostics):
// a plain attribute, since its weaver, which would add the logging at build time, is not here.
namespace PostSharp.Patterns.Diagnostics
{
    [AttributeUsage(AttributeTargets.All)]
    public class LogAttribute : Attribute
    {
        public bool AttributeExclude { get; set; }
    }
}
