/*
 * Holds a logging level, a logging area and a StringBuilder buffer exposed through LogData;
 * nothing in this class writes to the buffer. Init swaps in a new empty buffer, so a reference
 * obtained from LogData earlier keeps the old contents.
 */
using System.Text;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class DebuggingLogger : IDebuggingLogger
    {
        private DebugLogLevels _logLevel;
        private DebugLogArea _logArea;
        private StringBuilder _log = new StringBuilder();

        public DebuggingLogger()
            : base()
        {
        }

        #region IDebuggingLogger Members


        public StringBuilder LogData
        {
            get { return _log; }
        }

        public bool Init()
        {
            _log = new StringBuilder();
            return true;
        }

        public DebugLogLevels LoggingLevel
        {
            get
            {
                return _logLevel;
            }
            set
            {
                _logLevel = value;
            }
        }

        public DebugLogArea LoggingArea
        {
            get
            {
                return _logArea;
            }
            set
            {
                _logArea = value;
            }
        }

        #endregion
    }
}
