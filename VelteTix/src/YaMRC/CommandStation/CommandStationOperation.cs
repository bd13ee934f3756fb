/*
 * Steps for a command station's turnout queue: EnqueueTurnoutOperation sets _cs, then the turnout
 * thread calls Execute on each step in turn.
 */
namespace VelteTix.YaMRC.CommandStation
{
    public abstract class CommandStationOperation : VelteTix.Utils.QueueOperation
    {
        public ICommandStation _cs;

        public abstract void Execute();
    }

    public class SleepOperation : CommandStationOperation
    {
        private int _sleep;

        public SleepOperation(int sleep)
        {
            _sleep = sleep;
        }

        public override void Execute()
        {
            // Blocks the consuming thread, so every operation queued after this one waits _sleep
            // milliseconds.
            System.Threading.Thread.Sleep(_sleep);
        }
    }

    public class SendPacketOperation : CommandStationOperation
    {
        private byte[] _packet;

        public SendPacketOperation(byte[] packet)
        {
            _packet = packet;
        }

        public override void Execute()
        {
            // Relies on _cs, which EnqueueTurnoutOperation fills in before queuing.
            _cs.SendPacket(_packet);
        }
    }
}
