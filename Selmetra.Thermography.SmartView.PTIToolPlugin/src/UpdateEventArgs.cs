/*
 * Event payloads for an update. UpdateEventArgs carries an in-progress flag and a percentage set
 * at construction and exposed read-only as Progress. UpdateCompleteEventArgs carries only whether
 * the update succeeded.
 */
using System;


namespace Selmetra.Thermography.SmartView.PTIToolPlugin
{
    public class UpdateEventArgs : EventArgs
    {
        public bool updateInProgress;
        private int _progressPercent;

        public int Progress 
        { 
            get
            {
                return _progressPercent;
            }
        }

        public UpdateEventArgs(bool updateInProgress, int progressPercent)
        {
            this.updateInProgress = updateInProgress;
            _progressPercent = progressPercent;
        }
    }

    public class UpdateCompleteEventArgs : EventArgs
    {
        public bool updateSuccessful;

        public UpdateCompleteEventArgs(bool updateSuccessful)
        {
            this.updateSuccessful = updateSuccessful;
        }
    }
}
