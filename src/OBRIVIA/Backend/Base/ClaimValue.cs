using System;
using System.Security.Claims;

namespace OBRIVIA.Backend.Base
{
    /// <summary>
    /// Represents a claim with a specified type and value.
    /// </summary>
    /// <remarks>Claims are commonly used to express statements about a subject, such as user roles,
    /// permissions, or custom attributes. The Type and Value properties identify what the claim represents and its
    /// associated data.</remarks>
    public class ClaimValue
    {
        /// <summary>
        /// Gets or sets the claim type.
        /// </summary>
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the claim value.
        /// </summary>
        public string Value { get; set; } = string.Empty;


        /// <summary>
        /// Default constructor for ClaimValue.
        /// </summary>
        public ClaimValue() { }

        /// <summary>
        /// Creates a new ClaimValue.
        /// </summary>
        /// <param name="type">The type of the claim.</param>
        /// <param name="value">The value of the claim.</param>
        public ClaimValue(string type, string value)
        {
            // Arguments are stored as given, so a null type or value replaces the empty-string
            // defaults with null.
            Type = type;
            Value = value;
        }
    }
}
