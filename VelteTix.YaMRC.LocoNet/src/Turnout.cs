/*
 * Sets one turnout's position through LocoNet switch requests and follows the requests seen on the
 * bus to keep its state. Each change goes on the command station's turnout queue as three
 * operations instead of being sent at once.
 */
using VelteTix.YaMRC.CommandStation;
using VelteTix.YaMRC.Turnout;
using VelteTix.YaMRC.Util;

namespace VelteTix.YaMRC.LocoNet {
  internal class Turnout : AbstractTurnout {

    private CommandStation _commandStation;
    private int? _address = null;

    internal Turnout(CommandStation cs) {
      _commandStation = cs;
    }

    private void TurnoutHandler(byte[] packet) {
      // Byte 1's seven bits and byte 2's low four form the zero-based address; only requests with
      // bit 4 set, the output being switched on, change the state.
      int id = packet[1] + ((packet[2] & 0x0F) << 7 & 0xFFF8);
      if (id == _address && (packet[2] & 0x10) == 0x10) {
        _State = ((packet[2] & 0x20) == 0x20) ? TurnoutState.Thrown : TurnoutState.Closed;
        OnStateChanged(null);
      }
    }

    protected override void SelectAddress(int address) {
      if (!_address.HasValue)
        _commandStation.RegisterOpcode(OpCode.OPC_SW_REQ, TurnoutHandler);
      _address = address - 1;
    }

    protected override void SetTurnout(TurnoutState state) {
      if (_address.HasValue) {

        byte sw1 = (byte)(_address & 0x007F);
        byte sw2 = (byte)((_address >> 7 & 0x000F) | ((state == TurnoutState.Thrown) ? 0x20 : 0x00));

        // Bit 4 set turns the output on; after EnergizeTime the same request without it turns it
        // off again.
        _commandStation.EnqueueTurnoutOperation(
          new SendPacketOperation(new byte[] { (byte)OpCode.OPC_SW_REQ, sw1, (byte)(sw2 | 0x10), 0 }));
        _commandStation.EnqueueTurnoutOperation(
          new SleepOperation(this.EnergizeTime));          
        _commandStation.EnqueueTurnoutOperation(
          new SendPacketOperation(new byte[] {(byte) OpCode.OPC_SW_REQ, sw1, sw2, 0 }));

      }
    }

  }

}
