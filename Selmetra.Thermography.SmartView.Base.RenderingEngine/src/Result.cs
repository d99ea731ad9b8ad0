using System;
using System.Collections.Generic;
using System.Text;

namespace Selmetra.Thermography.SmartView.Base.RenderingEngine
{
    /// <summary>
    /// Result class that serves as the result from method calls to 
    /// the rendering engine.
    /// </summary>
    public class Result : IDisposable
    {
        // String containing any error conditions
        private string errorMessage = "";
        // String containing any warning conditions
        private string warningMessage = "";
        // Container for any object that must be returned
        private object contents;

        /// <summary>
        /// Explicit implementation, so Dispose is only reachable through an IDisposable reference
        /// or a using block. Afterwards Contents is null.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Only payloads that implement IDisposable are released; any other object is just
            // dropped.
            IDisposable disposable = contents as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
                disposable = null;
            }
            contents = null;
            // Requests a collection of generation 0 only, on every disposal.
            GC.Collect(0);
        }

        /// <summary>
        /// Default Result constructor
        /// </summary>
        public Result()
        {
            errorMessage = "";
            warningMessage = "";
            contents = null;
        }
        /// <summary>
        /// Error message getter and setter
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                // Each assignment appends to the existing text rather than replacing it, so "a"
                // then "b" reads "ab" with no separator. A null value throws; an empty string
                // leaves the message unchanged.
                if (value != null)
                    errorMessage += value;
                else
                    throw new System.ArgumentException("Invalid Error Message");
            }
        }
        /// <summary>
        /// Warning message getter and setter
        /// </summary>
        public string WarningMessage
        {
            get
            {
                return warningMessage;
            }
            set
            {
                // Unlike ErrorMessage, this replaces the previous text and accepts null.
                warningMessage = value;
            }
        }
        /// <summary>
        /// Contents getter and setter
        /// </summary>
        public object Contents
        {
            get
            {
                return contents;
            }
            set
            {
                contents = value;
            }
        }

        /// <summary>
        /// Overrides the base ToString() method for debugging purposes
        /// </summary>
        /// <returns>Returns a custom string representing the Results object</returns>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("+-----------------[ Result ]----------------------------");
            sb.AppendLine("|");
            sb.AppendLine("| Error Message\t: " + errorMessage);
            sb.AppendLine("| Warning Message\t: " + warningMessage);
            sb.AppendLine("+-----------------[ Contents ]----------------------------");
            // Strings and string dictionaries get their own layout; any other non-null payload
            // falls back to its own ToString, and null prints no contents line.
            if (contents is string)
            {
                sb.AppendLine("| " + contents.ToString());
            }
            else if (contents is Dictionary<string, string>)
            {
                Dictionary<string, string> d = (contents as Dictionary<string, string>);
                foreach (KeyValuePair<string, string> k in d)
                {
                    // One line per entry, key and value separated by two tabs.
                    sb.AppendLine("| " + k.Key + "\t\t" + k.Value);
                }
            }
            else if (contents != null)
            {
                sb.AppendLine("| " + contents.ToString());
            }
            sb.AppendLine("|");
            sb.AppendLine("+-------------------------------------------------------");

            return sb.ToString();
        }
    }    
}
