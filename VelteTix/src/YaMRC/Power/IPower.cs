using System;

namespace VelteTix.YaMRC.Power
{
    /// <summary>
    /// IPower interface class.
    /// </summary>
    public interface IPower
    {
        #region Power State Reporting

        /// <summary>
        /// Gets or sets the power output state
        /// </summary>
        PowerState State { get; set; }

        /// <summary>
        /// Raised by implementations after the state changes. PoweredOn and PoweredOff follow when
        /// the new state matches.
        /// </summary>
        event EventHandler StateChanged;

        /// <summary>
        /// Turns the power on
        /// </summary>
        void On();

        event EventHandler PoweredOn;

        /// <summary>
        /// Turns the power off
        /// </summary>
        void Off();

        event EventHandler PoweredOff;

        #endregion

    }

    /// <summary>
    /// Undetermined must stay distinct from Off, because a station may simply be unable to
    /// report power.
    /// </summary>
    public enum PowerState
    {
        Off,
        On,
        /// <summary>
        /// This indicates that the command station could not determine the power state. Some command
        /// stations are unable to report power states.
        /// </summary>
        Undetermined
    }
}
