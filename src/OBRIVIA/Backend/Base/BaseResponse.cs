/*
 * Abstract base for responses that can carry a request's correlation identifier.
 */
using System;

namespace OBRIVIA.Backend.Base
{
    public abstract class BaseResponse : BaseMessage
    {
        public BaseResponse(Guid correlationId) : base()
        {
            // Replaces the new identifier made by the field initializer.
            _correlationId = correlationId;
        }
        public BaseResponse() : base()        {        }
    }
}
