#region Using statements

using System;

using System.Threading;

using VelteTix.YaMRC.Power;
using VelteTix.YaMRC.Sensor;
using VelteTix.YaMRC.Throttle;
using VelteTix.YaMRC.Turnout;

#endregion

namespace VelteTix.YaMRC.CommandStation
{
    /// <summary>
    /// Base class for command stations.
    /// </summary>
    public abstract class AbstractCommandStation : ICommandStation
    {
        #region Interface components

        /// <summary>
        /// Retrieves a Throttle control instance
        /// </summary>
        /// <returns>A single IThrottle throttle control instance</returns>
        abstract public IThrottle GetThrottleInstance();

        /// <summary>
        /// Retrieves a Turnout control instance
        /// </summary>
        /// <returns>A single ITurnout turnout control instance</returns>
        abstract public ITurnout GetTurnoutInstance();

        /// <summary>
        /// Retrieves a Power control instance
        /// </summary>
        /// <returns>A single IPower power control instance</returns>
        abstract public IPower GetPowerInstance();

        /// <summary>
        /// Retrieves a Sensor instance
        /// </summary>
        /// <returns>A single ISensor sensor instance</returns>
        abstract public ISensor GetSensorInstance();

        #endregion

        #region Packet Events

        public event PacketHandler PacketArrived;
        public event PacketHandler PacketError;
        public event PacketHandler TransmissionError;

        /// <summary>
        /// These fire synchronously on the calling thread, which may be an I/O or turnout thread
        /// and not a UI thread.
        /// </summary>
        protected void FirePacketArrived(byte[] packet) { if (PacketArrived != null) PacketArrived(packet); }
        protected void FirePacketError(byte[] packet) { if (PacketError != null) PacketError(packet); }
        protected void FireTransmissionError(byte[] packet) { if (TransmissionError != null) TransmissionError(packet); }

        #endregion


        #region Packet send and receive

        abstract public void SendPacket(byte[] packet);

        #endregion

        #region Turnout and Sensor packet send and receive

        /// <summary>
        /// A derived class must return the same queue instance that it passed to
        /// StartTurnoutThread. Otherwise queued operations are never executed.
        /// </summary>
        abstract protected VelteTix.YaMRC.Turnout.TurnoutQueue TurnoutQueue { get; }

        public void EnqueueTurnoutOperation(CommandStationOperation op)
        {
            // The owning station is attached before the operation is queued, so Execute can reach
            // SendPacket.
            op._cs = this;
            TurnoutQueue.Enqueue(op);
        }

        /// <summary>
        /// Thread to take elements out of the turnout send queue
        /// And send them out.
        /// </summary>
        protected static void TurnoutThread(object param)
        {
            // A null or non-TurnoutQueue param causes a NullReferenceException on the first
            // Dequeue.
            VelteTix.YaMRC.Turnout.TurnoutQueue queue = param as VelteTix.YaMRC.Turnout.TurnoutQueue;
            try
            {
                while (true)
                {
                    // Runs until an exception is thrown. An exception from Execute, or a Dequeue
                    // after the queue is disposed, escapes the thread and ends the process.
                    queue.Dequeue().Execute();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected Thread StartTurnoutThread(VelteTix.YaMRC.Turnout.TurnoutQueue queue)
        {
            Thread turnoutThread = new Thread(new System.Threading.ParameterizedThreadStart(TurnoutThread));
            turnoutThread.Name = this.GetType().FullName + ":TurnoutThread";
            // As a background thread it does not keep the process alive on exit, even while it is
            // blocked in Dequeue.
            turnoutThread.IsBackground = true;
            turnoutThread.Start(queue);
            return turnoutThread;
        }

        #endregion

        #region Finalizer &amp; IDisposable functionality

        /// <summary>
        /// Releases the resources held by the command station.
        /// </summary>
        abstract public void Dispose();

        #endregion
    }
}
