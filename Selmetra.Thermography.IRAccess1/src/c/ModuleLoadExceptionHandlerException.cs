/*
 * Carries two failures from loading a module: the primary one as the inner exception, and a nested
 * one raised afterwards. The nested exception is serialized under its own key, and ToString
 * formats both into one block of text.
 */
namespace c
{
    using System;
    using System.Runtime.Serialization;
    using System.Security;
    using System.Security.Permissions;
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the value that GetObjectData stored, so the key must match the one used there.
            this.NestedException = (Exception) info.GetValue("NestedException", typeof(Exception));
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, so the message and inner exception are saved along with
            // the nested one.
            base.GetObjectData(info, context);
            info.AddValue("NestedException", this.NestedException, typeof(Exception));
        }

        /// <summary>
        /// The result is the type name and message on one line, then the primary exception text
        /// between start and end markers, then the nested text in the same way. A missing exception
        /// leaves empty text between its markers.
        /// </summary>
        public override string ToString()
        {
            string str;
            string str2;
            if (base.InnerException != null)
            {
                str = base.InnerException.ToString();
            }
            else
            {
                str = string.Empty;
            }
            if (this.NestedException != null)
            {
                str2 = this.NestedException.ToString();
            }
            else
            {
                str2 = string.Empty;
            }
            object[] args = new object[4];
            args[0] = base.GetType();
            args[1] = (base.Message != null) ? base.Message : string.Empty;
            args[2] = (str != null) ? str : string.Empty;
            args[3] = (str2 != null) ? str2 : string.Empty;
            return string.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", args);
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        /// <summary>
        /// Settable so that both the main constructor and the serialization constructor can assign
        /// it.
        /// </summary>
        public Exception NestedException { get; set; }
    }
}
