/*
 * Mirrors the track power through the LocoNet command station: it sends power-on or power-off
 * requests and sets its state from the GPON and GPOFF messages that the reader thread passes to
 * its handlers.
 */
using VelteTix.YaMRC.Power;

namespace VelteTix.YaMRC.LocoNet {
  internal class Power : AbstractPower {

    private CommandStation _commandStation;

    internal Power(CommandStation cs) {
      _commandStation = cs;
      _commandStation.RegisterOpcode(OpCode.OPC_GPOFF, PowerOffHandler);
      _commandStation.RegisterOpcode(OpCode.OPC_GPON, PowerOnHandler);
    }

    private void PowerOffHandler(byte[] packet) {
      _State = PowerState.Off;
      OnStateChanged(null);
    }

    private void PowerOnHandler(byte[] packet) {
      _State = PowerState.On;
      OnStateChanged(null);
    }

    protected override void SetPower(PowerState state) {
      if (state == PowerState.Undetermined)
        return;
      // Undetermined is filtered above, so any state other than Off sends power on.
      OpCode opcode = (state == PowerState.Off) ? OpCode.OPC_GPOFF : OpCode.OPC_GPON;
      // The trailing zero only reserves the checksum byte, which SendPacket fills in before
      // writing.
      _commandStation.SendPacket(new byte[] { (byte)opcode, 0 });
    }

  }

}
