// Stand-ins for the logging aspects of PostSharp (PostSharp.Patterns.Diagnostics) and JustLogIt (JustLogIt.Aspects):
// plain attributes, since their weavers, which would add the logging at build time, are not here.
namespace PostSharp.Patterns.Diagnostics
{
    [AttributeUsage(AttributeTargets.All)]
    public class LogAttribute : Attribute
    {
        public bool AttributeExclude { get; set; }
    }
}

namespace JustLogIt.Aspects
{
    [AttributeUsage(AttributeTargets.All)]
    public class LogAttribute : Attribute { }
}
