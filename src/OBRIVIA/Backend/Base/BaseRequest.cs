/*
 * Abstract base for requests, which take a new correlation identifier from the base.
 */
namespace OBRIVIA.Backend.Base
{
    public abstract class BaseRequest : BaseMessage
    {
        protected BaseRequest() : base()     {     }
    }

}
