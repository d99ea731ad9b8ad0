namespace Selmetra.Controls.IrAnalysis.Models {
    #region Using Directives

    using Selmetra.Thermography.IRAccess.Streaming;

    #endregion

    /// <summary>
    /// Describes a streaming mode.
    /// </summary>
    public class StreamingMode {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamingMode" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="mode">The mode.</param>
        public StreamingMode(string name, StreamMode mode) {
            // Name has a private setter, so this assignment is the only place it is set. A null
            // name is stored as given, without a check.
            Name = name;
            // Mode stays publicly settable after construction. This class raises no change
            // notification, so a later change does not reach a binding on its own.
            Mode = mode;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public StreamMode Mode { get; set; }

        /// <summary>
        /// Gets the name of the display.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        public string Name { get; private set; }

        #endregion
    }
}
