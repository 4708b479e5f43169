using System;

namespace OBRIVIA.Backend.Base
{
    /// <summary>
    /// Base Message class.
    /// </summary>
    public abstract class BaseMessage
    {
        /// <summary>
        /// Unique identifier for the current request.
        /// </summary>
        /// <returns>Unique identifier.</returns>
        public Guid CorrelationId()
        {
            // A new id is generated for every instance; BaseResponse may overwrite it to carry a
            // request's id.
            return _correlationId;
        }

        /// <summary>
        /// Unique identifier.
        /// </summary>
        protected Guid _correlationId = Guid.NewGuid();
    }
}
