namespace Selmetra.Controls.IrAnalysis.Models {
    #region Using Directives

    using Selmetra.Controls.IrAnalysis.Mvvm;
    using Selmetra.Thermography.IRAccess;

    #endregion

    /// <summary>
    /// Describes a temperature color alarm.
    /// </summary>
    public class TemperatureAlarm : PropertyChangedBase {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TemperatureAlarm" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="mode">The mode.</param>
        public TemperatureAlarm(string name, ColorAlarmMode mode) {
            // Name is set only here. A null name is accepted unchecked. The auto-property raises
            // no PropertyChanged, so nothing is notified at construction.
            Name = name;
            // Both setters are private, so name and mode stay fixed for the object's lifetime.
            // This makes the inherited change notification unused by these two properties.
            Mode = mode;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the mode of this instance.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public ColorAlarmMode Mode { get; private set; }

        #endregion
    }
}
