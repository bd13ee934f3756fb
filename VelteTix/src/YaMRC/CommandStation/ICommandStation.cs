using System;

using VelteTix.YaMRC.Throttle;
using VelteTix.YaMRC.Power;
using VelteTix.YaMRC.Sensor;
using VelteTix.YaMRC.Turnout;

namespace VelteTix.YaMRC.CommandStation
{
    /// <summary>
    /// Handlers receive only the raw bytes, with no sender, so one handler cannot tell two stations
    /// apart.
    /// </summary>
    public delegate void PacketHandler(byte[] packet);

    /// <summary>
    /// Interface to a command station. Includes methods for allocating
    /// power, throttle, turnout, sensor and other command station objects.
    /// Most command station objects are built to use a single instance
    /// of the command station. (Exceptions may be the XpressNet, where
    /// multiple connections may be used.)
    /// </summary>
    /// <example>
    /// PCorX24a cs = new PCorX24a("COM1");
    /// ITurnout = cs.GetTurnoutInstance();
    /// </example>
    /// <remarks>
    /// These should be considered a singleton interface in the
    /// generic programming sense (see the Factory design pattern)
    /// </remarks>
    /// <seealso cref="IThrottle"/>
    /// <seealso cref="ITurnout"/>
    /// <seealso cref="IPower"/>
    /// <seealso cref="ISensor"/>
    public interface ICommandStation : IDisposable
    {
        IThrottle GetThrottleInstance();
        ITurnout GetTurnoutInstance();
        IPower GetPowerInstance();
        ISensor GetSensorInstance();

        event PacketHandler PacketArrived;
        event PacketHandler PacketError;
        event PacketHandler TransmissionError;

        /// <summary>
        /// On the queued turnout path this is called from the background turnout thread.
        /// </summary>
        void SendPacket(byte[] packet);

        /// <summary>
        /// Operations run in order, one at a time, on the station's turnout thread. Sleep
        /// operations can therefore pace the packets that follow them.
        /// </summary>
        void EnqueueTurnoutOperation(CommandStationOperation op);
    }
}
