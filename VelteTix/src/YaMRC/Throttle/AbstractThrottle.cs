/*
 * Keeps a throttle's last requested name, address, speed, speed-step mode, direction and 21
 * function states in fields, and hands each new value to an abstract hook that a command-station
 * subclass implements. Every setter stores before acting, so getters return the last stored value,
 * which subclasses may also write through the protected fields. Only the Name setter raises its
 * own event; the other protected On... methods are for subclasses to call. Functions returns this,
 * so indexing it reaches the function indexer below.
 */
using System;

namespace VelteTix.YaMRC.Throttle
{
    /// <summary>
    /// Summary description for AbstractThrottle.
    /// </summary>
    public abstract class AbstractThrottle : IThrottle, IFunctions
    {
        #region Name

        protected string _Name = "<none>";

        /// <summary>
        /// Initializes a throttle with the specified name.
        /// </summary>
        /// <param name="value">Name of the throttle</param>
        /// <remarks>
        /// Types deriving from AbstractThrottle must call OnNameChanged for
        /// this event to work.
        /// </remarks>
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                // Raised after storing, so handlers read the new Name; an override of
                // OnNameChanged has to call the base method to keep the event firing.
                OnNameChanged(new EventArgs());
            }
        }

        public event EventHandler NameChanged;

        #endregion

        #region Address

        protected int _Address = 3;

        /// <summary>
        /// Provides access to the throttle address.
        /// </summary>
        /// <remarks>
        /// Note that some command stations require address translations
        /// for particular protocols. Sensors should generally be addressed
        /// [0..2043], and the others as [0..126] for accessories and
        /// [0..9999] for locos.
        /// </remarks>
        public int Address
        {
            get { return _Address; }
            set
            {
                _Address = value;
                // The value reaches SelectAddress unchanged: nothing here checks its range or
                // translates it, and AddressChanged is not raised.
                SelectAddress(value);
            }
        }

        public event EventHandler AddressChanged;

        protected abstract void SelectAddress(int address);

        #endregion


        #region Speed

        protected int _Speed = 0;

        /// <summary>
        /// Gets/sets the throttle speed.
        /// </summary>
        /// <remarks>
        /// Value should be in the range [0..126]
        /// </remarks>
        public int Speed
        {
            get { return _Speed; }
            set
            {
                // Clamps into 0..126 before storing and sending: 200 becomes 126, -5 becomes 0, 60
                // stays 60; SetSpeed gets the clamped value, which Speed then returns.
                _Speed = (value < 0 ? 0 : (value > 126 ? 126 : value));
                SetSpeed(_Speed);
            }
        }

        public event EventHandler SpeedChanged;

        /// <summary>
        /// Reads Speed before calling the hook and returns it, so a caller can restore the earlier
        /// speed; this method itself leaves _Speed unchanged.
        /// </summary>
        public int EmergencyStop()
        {
            int s = Speed;
            SetEmergencyStop();
            return s;
        }

        protected abstract void SetSpeed(int speed);

        protected abstract void SetEmergencyStop();
        #endregion

        #region Speed steps

        /// <summary>
        /// Starts Undetermined; as with Direction, nothing in this class replaces that value until
        /// a caller or subclass sets it.
        /// </summary>
        protected SpeedStep _SpeedSteps = SpeedStep.Undetermined;

        /// <summary>
        /// Gets/sets the number of steps to use in the speed control
        /// </summary>
        public SpeedStep SpeedSteps
        {
            get { return _SpeedSteps; }
            set
            {
                _SpeedSteps = value;
                SetSpeedSteps(_SpeedSteps);
            }
        }

        public event EventHandler SpeedStepsChanged;

        protected abstract void SetSpeedSteps(SpeedStep speedSteps);

        #endregion

        #region Direction

        protected DirectionState _Direction = DirectionState.Undetermined;

        /// <summary>
        /// Gets/sets the direction for this loco.
        /// </summary>
        public DirectionState Direction
        {
            get { return _Direction; }
            set
            {
                _Direction = value;
                SetDirection(_Direction);
            }
        }

        public event EventHandler DirectionChanged;

        /// <summary>
        /// Set the direction forward.
        /// </summary>
        public void Forward() { Direction = DirectionState.Forward; }

        /// <summary>
        /// Set the direction backward.
        /// </summary>
        public void Backward() { Direction = DirectionState.Backward; }


        protected abstract void SetDirection(DirectionState dir);

        #endregion

        #region Functions

        /// <summary>
        /// Provides access to the functions functionality.
        /// </summary>
        public IFunctions Functions { get { return this; } }

        public event EventHandler FunctionsChanged;

        /// <summary>
        /// One handler slot per function, indexed like _Functions; the property below returns the
        /// array itself, so callers subscribe with, e.g., FunctionChanged[3] += handler.
        /// </summary>
        private EventHandler[] _FunctionChanged = new EventHandler[21];
        public EventHandler[] FunctionChanged { get { return _FunctionChanged; } }

        /// <summary>
        /// Holds states for functions 0 through 20, all Undetermined at start; its length of 21
        /// bounds the indexer and must match the 21 slots of _FunctionChanged.
        /// </summary>
        protected FunctionState[] _Functions = new FunctionState[]
            {
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
                FunctionState.Undetermined,
            };

        public FunctionState this[int function]
        {
            get { return _Functions[function]; }
            set
            {
                // Storing first means an index outside 0..20 throws IndexOutOfRangeException
                // before any hook runs.
                _Functions[function] = value;
                // Picks the hook by range: 0-4, 5-8, 9-12, 13-16, 17-20. For function 7 the first
                // test fails and 7 < 9 passes, so SetFunctionGroup5_8(7, value) runs; no event is
                // raised here.
                if (function < 5)
                    SetFunctionGroup0_4(function, value);
                else if (function < 9)
                    SetFunctionGroup5_8(function, value);
                else if (function < 13)
                    SetFunctionGroup9_12(function, value);
                else if (function < 17)
                    SetFunctionGroup13_16(function, value);
                else if (function < 21)
                    SetFunctionGroup17_20(function, value);
            }
        }

        /// <summary>
        /// Light is function 0 reached through Functions, so a write stores _Functions[0] and calls
        /// SetFunctionGroup0_4(0, value); the setter does not raise LightChanged.
        /// </summary>
        public FunctionState Light
        {
            get { return Functions[0]; }
            set { Functions[0] = value; }
        }

        public event EventHandler LightChanged;

        /// <summary>
        /// Each hook gets one changed function and its new state; _Functions already holds that
        /// state, so a hook that sends a whole group can read the other members from the array.
        /// </summary>
        protected abstract void SetFunctionGroup0_4(int function, FunctionState state);

        protected abstract void SetFunctionGroup5_8(int function, FunctionState state);

        protected abstract void SetFunctionGroup9_12(int function, FunctionState state);

        protected abstract void SetFunctionGroup13_16(int function, FunctionState state);

        protected abstract void SetFunctionGroup17_20(int function, FunctionState state);

        #endregion

        #region Protected event handlers

        protected virtual void OnNameChanged(EventArgs e)
        {
            if (NameChanged != null) NameChanged(this, e);
        }

        protected virtual void OnAddressChanged(EventArgs e)
        {
            if (AddressChanged != null) AddressChanged(this, e);
        }

        protected virtual void OnSpeedChanged(EventArgs e)
        {
            if (SpeedChanged != null) SpeedChanged(this, e);
        }

        protected virtual void OnSpeedStepsChanged(EventArgs e)
        {
            if (SpeedStepsChanged != null) SpeedStepsChanged(this, e);
        }

        protected virtual void OnDirectionChanged(EventArgs e)
        {
            if (DirectionChanged != null) DirectionChanged(this, e);
        }

        protected virtual void OnFunctionsChanged(EventArgs e )
        {
            if (FunctionsChanged != null) FunctionsChanged(this, e);
        }

        /// <summary>
        /// Raises, in order, the handler in FunctionChanged[function], LightChanged when function
        /// is 0, and FunctionsChanged every time; function 0 fires all three. An index outside
        /// 0..20 throws before any handler runs.
        /// </summary>
        protected virtual void OnFunctionChanged(int function, EventArgs e)
        {
            if (FunctionChanged[function] != null)
                FunctionChanged[function](this, e);
            if (function == 0)
                OnLightChanged(e);
            OnFunctionsChanged(e);
        }

        protected virtual void OnLightChanged(EventArgs e)
        {
            if (LightChanged != null) LightChanged(this, e);
        }
        #endregion
    }
}
