using System;

namespace VelteTix.YaMRC.Throttle
{
    /// <summary>
    /// IThrottle interface class.
    /// </summary>
    public interface IThrottle
    {
        #region Name

        /// <summary>
        /// Gets/sets the name of this throttle.
        /// <example>
        /// Throttle t = cs.GetThrottleInstance();
        /// t.Name = "L Turnout Control";
        /// </example>
        /// </summary>
        string Name { get; set; }

        event EventHandler NameChanged ;

        #endregion

        #region Address

        /// <summary>
        /// Provides access to the loco address
        /// </summary>
        /// <remarks>
        /// Note that some command stations use address numbers differently for
        /// different protocols. Use [0..2043] for sensors, the others as
        /// [0..126] for accessories and [0..9999] for locos.
        /// </remarks>
        int Address { get; set; }

        event EventHandler AddressChanged;

        #endregion

        #region Speed

        /// <summary>
        /// Provide access to the throttle speed. This value is the command station-independent
        /// throttle speed level (the command station converts as necessary to point-to-point values)
        /// speed range value, from 0 to 126.
        /// </summary>
        /// <remarks>
        /// Modifying this will cause the command station to transmit an appropriate packet, if
        /// the throttle has had its loco address selected.
        /// </remarks>
        int Speed { get; set; }

        /// <summary>
        /// Speed is always in the range 0 to 126 regardless of the speed step mode, and the command
        /// station scales it.
        /// </summary>
        event EventHandler SpeedChanged;

        /// <summary>
        /// Returns the speed from just before the stop.
        /// </summary>
        int EmergencyStop();

        #endregion

        #region Speed steps

        /// <summary>
        /// Use SpeedStep property to control the number of speed steps on a throttle.
        /// </summary>
        /// <remarks>
        /// More speed steps results in a higher "perceived" resolution, meaning that you
        /// can more finely control speed changes for your locomotive using more speed steps.
        /// Always choose a speed step that agrees with the decoder in your locomotive.
        /// </remarks>
        SpeedStep SpeedSteps
        {
            get;
            set;
        }

        event EventHandler SpeedStepsChanged;

        #endregion

        #region Direction

        /// <summary>
        /// Gets/sets the direction for this loco.
        /// </summary>
        /// <remarks>
        /// Modifying this will cause the command station to transmit an appropriate packet, if
        /// the throttle has had its loco address selected.
        /// </remarks>
        DirectionState Direction { get; set; }

        event EventHandler DirectionChanged;

        /// <summary>
        /// Sets the direction property to forward
        /// </summary>
        /// <remarks>
        /// Calls Direction = DirectionState.Forward
        /// </remarks>
        void Forward();

        /// <summary>
        /// Sets the direction prperty to backward
        /// </summary>
        /// <remarks>
        /// Calls Direction = DirectionState.Backward
        /// </remarks>
        void Backward();

        #endregion

        #region Functions

        IFunctions Functions { get; }

        event EventHandler FunctionsChanged;

        /// <summary>
        /// Holds one handler slot per function number. Writing to the array registers a handler for
        /// that function.
        /// </summary>
        EventHandler[] FunctionChanged { get; }

        /// <summary>
        /// Light is the same state as function 0.
        /// </summary>
        FunctionState Light { get; set; }

        event EventHandler LightChanged;
        #endregion
    }

    /// <summary>
    /// Gives indexed access to the function states of a throttle.
    /// </summary>
    public interface IFunctions
    {
        /// <summary>
        /// Valid indices are 0 to 20 in AbstractThrottle.
        /// </summary>
        FunctionState this[int function] { get; set; }
    }

    /// <summary>
    /// Define an enum type to hold direction state
    /// </summary>
    public enum DirectionState
    {
        Forward,
        Backward,
        /// <summary>
        /// This indicates that the command station could not determine the direction.
        /// </summary>
        Undetermined
    }

    /// <summary>
    /// Define an enum type to hold Light state
    /// </summary>
    public enum FunctionState
    {
        Off,
        On,
        /// <summary>
        /// This indicates that the command station could not determine the function state.
        /// </summary>
        Undetermined
    }

    /// <summary>
    /// Define an enum type to hold the number of speed steps on a throttle
    /// </summary>
    public enum SpeedStep
    {
        /// <summary>
        /// 14 steps
        /// </summary>
        Steps14,
        /// <summary>
        /// 27 steps
        /// </summary>
        Steps27,
        /// <summary>
        /// 28 steps
        /// </summary>
        Steps28,
        /// <summary>
        /// 128 steps. This is the maximum supported.
        /// </summary>
        Steps128,
        /// <summary>
        /// This value just indicates value hasn't been determined.
        /// </summary>
        Undetermined
    }
}
