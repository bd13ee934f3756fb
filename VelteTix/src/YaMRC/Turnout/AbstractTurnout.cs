using System;

namespace VelteTix.YaMRC.Turnout
{
    /// <summary>
    /// Summary description for AbstractTurnout.
    /// </summary>
    public abstract class AbstractTurnout : ITurnout
    {
        #region Name

        protected string _Name = "<none>";

        /// <summary>
        /// Initializes a turnout with the specified name.
        /// </summary>
        /// <param name="value">Name of the turnout</param>
        /// <remarks>
        /// Types deriving from AbstractTurnout must call OnNameChanged for
        /// this event to work.
        /// </remarks>
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                // The event is raised on every assignment, even when the value is the same.
                OnNameChanged(EventArgs.Empty);
            }
        }

        public event EventHandler NameChanged;

        #endregion

        #region Address

        /// <summary>
        /// -1 means no address is selected yet, since valid turnout addresses start at 1.
        /// </summary>
        protected int _Address = -1;

        /// <summary>
        /// Provides access to the turnout address.
        /// </summary>
        /// <remarks>
        /// Note that some command stations use address numbers differently for
        /// different protocols. Turnout addresses should be treated as
        /// [1..2043], and not transformed by the calling program.
        /// </remarks>
        public int Address
        {
            get { return _Address; }
            set
            {
                // The value is stored before SelectAddress runs. AddressChanged is left to the
                // derived class to raise.
                _Address = value;
                SelectAddress(value);
            }
        }

        public event EventHandler AddressChanged;

        protected abstract void SelectAddress(int address);

        #endregion

        #region Energize time

        /// <summary>
        /// The default energize time is 150, typically milliseconds.
        /// </summary>
        protected int _EnergizeTime = 150;

        /// <summary>
        /// Gets or sets the turnout operation timeout. This is the
        /// automatic timeout after which the command station will
        /// de-energize the turnout, typically in milliseconds. (You may
        /// manually de-energize the turnout.)
        /// </summary>
        public int EnergizeTime
        {
            get { return _EnergizeTime; }
            set
            {
                // Only the event is raised here. How the time is applied to the hardware is up to
                // the derived class.
                _EnergizeTime = value;
                OnEnergizeTimeChanged(EventArgs.Empty);
            }
        }

        public event EventHandler EnergizeTimeChanged;

        #endregion

        #region State

        protected TurnoutState _State = TurnoutState.Undetermined;

        /// <summary>
        /// Gives the current state of the turnout.
        /// </summary>
        /// <returns>The turnout state</returns>
        public TurnoutState State
        {
            get { return _State; }
            set
            {
                // The state is stored before SetTurnout sends it. StateChanged, Thrown and Closed
                // are raised only when a derived class calls OnStateChanged.
                _State = value;
                SetTurnout(value);
            }
        }

        protected abstract void SetTurnout(TurnoutState state);

        public event EventHandler StateChanged;

        public void Throw() { State = TurnoutState.Thrown; }
        /// <summary>
        /// Indicates that the turnout has been thrown.
        /// </summary>
        public event EventHandler Thrown;

        public void Close() { State = TurnoutState.Closed; }
        /// <summary>
        /// Indicates that the turnout has been closed.
        /// </summary>
        public event EventHandler Closed;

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

        protected virtual void OnEnergizeTimeChanged(EventArgs e)
        {
            if (EnergizeTimeChanged != null) EnergizeTimeChanged(this, e);
        }

        /// <remarks>
        /// This method will also cause the specialized event handler to be
        /// called when the state matches.
        /// </remarks>
        protected void OnStateChanged(EventArgs e)
        {
            if (StateChanged != null) StateChanged(this, e);
            // Thrown or Closed follows StateChanged, and Undetermined raises neither.
            switch (State)
            {
                case TurnoutState.Thrown:
                    OnThrown(e);
                    break;
                case TurnoutState.Closed:
                    OnClosed(e);
                    break;
            }
        }

        protected void OnThrown(EventArgs e)
        {
            if (Thrown != null) Thrown(this, e);
        }

        protected void OnClosed(EventArgs e)
        {
            if (Closed != null) Closed(this, e);
        }

        #endregion
    }
}
