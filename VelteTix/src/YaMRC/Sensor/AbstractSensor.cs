using System;

namespace VelteTix.YaMRC.Sensor
{
    /// <summary>
    /// Summary description for AbstractSensor.
    /// </summary>
    public abstract class AbstractSensor : ISensor
    {
        #region Name

        protected string _Name = "<none>";

        /// <summary>
        /// Initializes a sensor with the specified name.
        /// </summary>
        /// <param name="value">Descriptive name of the sensor</param>
        /// <remarks>
        /// Types deriving from AbstractSensor must call OnNameChanged for
        /// this event to work.
        /// </remarks>
        public string Name
        {
            get { return _Name; }
            set
            {
                // The field is stored before the event fires, so NameChanged handlers that read
                // Name see the new value. The event fires on every assignment, even when the value
                // is unchanged.
                _Name = value;
                OnNameChanged(new EventArgs());
            }
        }

        public event EventHandler NameChanged;

        #endregion

        #region Address

        /// <summary>
        /// -1 marks a sensor with no address selected yet, since 0 is a valid sensor address.
        /// </summary>
        protected int _Address = -1;

        /// <summary>
        /// Provides access to the sensor address.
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
                // The value is stored before SelectAddress runs, so a derived SelectAddress that
                // reads Address sees the new value. AddressChanged is not raised here, so a
                // derived class has to call OnAddressChanged itself.
                _Address = value;
                SelectAddress(value);
            }
        }

        public event EventHandler AddressChanged;

        protected abstract void SelectAddress(int address);

        #endregion


        #region State

        /// <summary>
        /// State has no setter. Derived classes write _State and then call OnStateChanged so the
        /// events fire against the new value.
        /// </summary>
        protected SensorState _State = SensorState.Undetermined;

        /// <summary>
        /// Gives the current state of the sensor.
        /// </summary>
        /// <returns>The sensor state</returns>
        public SensorState State
        {
            get { return _State; }
        }

        /// <summary>
        /// Indicates that the sensor's state has changed.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Indicates that the sensor has activated.
        /// </summary>
        public event EventHandler Activated;
        /// <summary>
        /// Indicates that the sensor has deactivated.
        /// </summary>
        public event EventHandler Deactivated;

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

        /// <remarks>
        /// This method will also cause the specialized event handler to be
        /// called when the state matches.
        /// </remarks>
        protected void OnStateChanged(EventArgs e)
        {
            if (StateChanged != null) StateChanged(this, e);
            // Activated or Deactivated fires only after StateChanged, and Undetermined raises
            // neither of them.
            switch (State)
            {
                case SensorState.On:
                    OnActivated(e);
                    break;
                case SensorState.Off:
                    OnDeactivated(e);
                    break;
            }
        }

        protected void OnActivated(EventArgs e)
        {
            if (Activated != null) Activated(this, e);
        }

        protected void OnDeactivated(EventArgs e)
        {
            if (Deactivated != null) Deactivated(this, e);
        }

        #endregion
    }
}
