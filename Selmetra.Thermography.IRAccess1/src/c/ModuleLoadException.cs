/*
 * Exception type for a module that fails to load, with message, inner exception and serialization
 * constructors.
 */
namespace c
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Security;
    using System.Security.Permissions;
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        /// <summary>
        /// Message text for a second failure that occurs after the primary one.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        /// <summary>
        /// This protected serialization constructor lets the derived handler exception restore its
        /// base state before reading its own field.
        /// </summary>
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ModuleLoadException(string message) : base(message)
        {
        }
    }
}
