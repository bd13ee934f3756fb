#region Using Statement

using System;

#endregion

namespace VelteTix.YaMRC.Sensor
{
    /// <summary>
    /// ISensor interface class.
    /// </summary>
    public interface ISensor
    {
        #region Name

        /// <summary>
        /// Type a descriptive name for the sensor, if desired.
        /// </summary>
        /// <remarks>
        /// Fires NameChanged event when changed.
        /// </remarks>
        string Name { get; set; }

        /// <summary>
        /// Raised after Name is set, with the new value already readable.
        /// </summary>
        event EventHandler NameChanged;

        #endregion

        #region Address

        /// <summary>
        /// Provides access to the sensor address
        /// </summary>
        /// <remarks>
        /// Fires AddressChanged event when changed.
        /// </remarks>
        /// <param name="value">The address must pertain to a physical sensor address
        /// (typically a value in the range [0..2043] for DCC-coded systems).
        /// Overloading the digital sensor address range with other
        /// purposes will cause unpredictable results,
        /// and may cause conflicts with command stations and decoders.</param>
        /// <returns>The address in DCC's natural digital space</returns>
        int Address { get; set; }

        event EventHandler AddressChanged;

        #endregion

        #region State

        /// <summary>
        /// Gets the current state of the sensor.
        /// </summary>
        /// <remarks>
        /// Fires StateChanged event when changed.</remarks>
        SensorState State { get; }

        event EventHandler StateChanged;

        /// <summary>
        /// Activated and Deactivated follow StateChanged when the state becomes On or Off. Neither
        /// fires for Undetermined.
        /// </summary>
        event EventHandler Activated;
        event EventHandler Deactivated;

        #endregion
    }

    /// <summary>
    /// Callers must treat Undetermined as "not known" rather than as Off.
    /// </summary>
    public enum SensorState
    {
        Off,
        On,
        /// <summary>
        /// This indicates that the command station could not determine the sensor state.
        /// </summary>
        Undetermined
    }
}
