/*
 * Declares a static upgrade switch and two event-argument classes: one carries whether an update
 * is in progress, the other whether an update succeeded.
 */
using System;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.GeminiPlugIn;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public struct GeminiWifiBTUpgrade
    {

        /// <summary>
        /// Static and readonly, so the value stays fixed at true for the whole process.
        /// </summary>
        public static readonly bool AllowUpgrades = true;
    }

    public class UpdateEventArgs : EventArgs
    {
        public bool updateInProgress;

        public UpdateEventArgs(bool updateInProgress)
        {
            this.updateInProgress = updateInProgress;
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
