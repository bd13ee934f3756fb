using System;

namespace VelteTix.YaMRC.Power
{
    /// <summary>
    /// Summary description for AbstractPower.
    /// </summary>
    public abstract class AbstractPower : IPower
    {
        #region Power State Reporting

        /// <summary>
        /// The state stays Undetermined until it is first set, because some command stations cannot
        /// report power.
        /// </summary>
        protected PowerState _State = PowerState.Undetermined;

        /// <summary>
        /// Gets or sets the power output state
        /// </summary>
        public PowerState State
        {
            get { return _State; }
            set
            {
                // The value is stored before SetPower runs, and StateChanged is not raised here. A
                // derived class raises it through OnStateChanged once the change is confirmed.
                _State = value;
                SetPower(value);
            }
        }

        protected abstract void SetPower(PowerState state);

        public event EventHandler StateChanged;

        /// <summary>
        /// Turns the power on
        /// </summary>
        public void On() { State = PowerState.On; }

        public event EventHandler PoweredOn;

        /// <summary>
        /// Turns the power off
        /// </summary>
        public void Off() { State = PowerState.Off; }

        public event EventHandler PoweredOff;

        #endregion

        #region Event handlers

        protected void OnStateChanged(EventArgs e)
        {
            // StateChanged fires first, followed by PoweredOn or PoweredOff. Undetermined raises
            // neither.
            if (StateChanged != null) StateChanged(this, e);
            if (State == PowerState.On && PoweredOn != null) PoweredOn(this, e);
            if (State == PowerState.Off && PoweredOff != null) PoweredOff(this, e);
        }
        #endregion
    }
}
