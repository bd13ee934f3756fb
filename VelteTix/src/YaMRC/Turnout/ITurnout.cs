using System;

namespace VelteTix.YaMRC.Turnout
{
    /// <summary>
    /// ITurnout interface class.
    /// </summary>
    public interface ITurnout
    {
        #region Name

        /// <summary>
        /// Gets/sets the name for this turnout.
        /// </summary>
        string Name { get; set; }

        event EventHandler NameChanged;

        #endregion

        #region Address

        /// <summary>
        /// Provides access to the turnout address
        /// </summary>
        /// <remarks>
        /// <para>
        /// Note that some command stations use differing address numbers for
        /// different protocols. Turnout addresses should be treated as
        /// [1..2043], and not transformed by the calling program.
        /// </para>
        /// <para>
        /// Fires AddressChanged event when the value is changed.
        /// </para>
        /// </remarks>
        int Address { get; set; }

        event EventHandler AddressChanged;

        #endregion

        #region Energize time

        /// <summary>
        /// The value is typically in milliseconds. AbstractTurnout defaults it to 150.
        /// </summary>
        int EnergizeTime { get; set; }

        event EventHandler EnergizeTimeChanged;

        #endregion

        #region State

        /// <summary>
        /// Gets or sets the turnout state.
        /// </summary>
        /// <remarks>
        /// Fires StateChanged event when changed.</remarks>
        TurnoutState State { get; set; }

        event EventHandler StateChanged;

        /// <summary>
        /// Equivalent to setting State to Thrown.
        /// </summary>
        void Throw();

        /// <summary>
        /// For turnouts, this indicates the turnout has been thrown to the
        /// light, or straight state, corresponding to a DCC=0.
        /// </summary>
        /// <remarks>
        /// This event is also fired when the State property is set to Thrown.
        /// </remarks>
        event EventHandler Thrown;

        /// <summary>
        /// Equivalent to setting State to Closed. This is the turnout command, not a dispose
        /// method.
        /// </summary>
        void Close();

        /// <summary>
        /// For turnouts, this indicates the turnout has been closed to the
        /// dark, or curve state, corresponding to a DCC=1.
        /// </summary>
        /// <remarks>
        /// This event is also fired when the State property is set to Closed.
        /// </remarks>
        event EventHandler Closed;

        #endregion
    }

    /// <summary>
    /// Closed is listed first, so a default TurnoutState is Closed rather than Undetermined.
    /// </summary>
    public enum TurnoutState
    {
        Closed,
        Thrown,

        /// <summary>
        /// This indicates the state hasn't been explicitly set.
        /// </summary>
        Undetermined
    }
}
