using System;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
    public delegate void InProgressHandler(object sender, UpdateEventArgs e);

    /// <summary>
    /// Carries one progress report for an update run. The percent is stored exactly as passed; no
    /// range check is applied, so values outside 0 to 100 reach handlers unchanged.
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        private int _progressPercent;

        /// <summary>
        /// Gets the progress.
        /// </summary>
        /// <value>The progress.</value>
        public int Progress
        {
            get
            {
                return _progressPercent;
            }
        }

        /// <summary>
        /// Public mutable field, so a handler can change it after construction, unlike the
        /// read-only Progress.
        /// </summary>
        public bool updateInProgress;
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateEventArgs"/> class.
        /// </summary>
        /// <param name="updateInProgress">Whether the update is in progress.</param>
        /// <param name="progressPercent">The progress in percent.</param>
        public UpdateEventArgs(bool updateInProgress, int progressPercent)
        {
            this.updateInProgress = updateInProgress;
            _progressPercent = progressPercent;
        }
    }

    /// <summary>
    /// Raised once the run ends, carrying only success or failure.
    /// </summary>
    public class UpdateCompleteEventArgs : EventArgs
    {
        public bool updateSuccessful;

        public UpdateCompleteEventArgs(bool updateSuccessful)
        {
            this.updateSuccessful = updateSuccessful;
        }
    }
}
