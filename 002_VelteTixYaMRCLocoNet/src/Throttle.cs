using System;
using VelteTix.YaMRC.Throttle;

namespace VelteTix.YaMRC.LocoNet {
  public class Throttle : AbstractThrottle {

    private CommandStation _commandStation;
    private int? _address = null;
    private byte? _slot = null;

    internal Throttle(CommandStation cs) {
      _commandStation = cs;
    }

    private void DirectionF0_4Handler(byte[] packet) {
      // Direction and F0-F4 reports are matched against the slot, but no state is taken from them
      // yet.
      if (_slot == packet[1]) {

      }
    }

    private void F5_F8Handler(byte[] packet) {
      if (_slot == packet[1]) {

      }
    }

    private void SpeedHandler(byte[] packet) {
      if (_slot == packet[1]) {
        // The event fires only when the reported speed differs, so echoes of our own command are
        // not reported again.
        if (_Speed != packet[2]) {
          _Speed = packet[2];
          OnSpeedChanged(EventArgs.Empty);
        }
      }
    }

    private void SlotDataHandler(byte[] packet) {
      // The slot data reply splits the address into seven-bit parts: low in packet[4], high in
      // packet[9].
      int address = packet[4] + (packet[9] << 7);
      // The slot number is learned only from the reply for this address; until then speed commands
      // are dropped.
      if (address == _address) {
        _slot = packet[2];
      }
    }

    protected override void SelectAddress(int address) {
      if (!_address.HasValue) {
        _commandStation.RegisterOpcode(OpCode.OPC_LOCO_DIRF, DirectionF0_4Handler);
        _commandStation.RegisterOpcode(OpCode.OPC_LOCO_SND, F5_F8Handler);
        _commandStation.RegisterOpcode(OpCode.OPC_LOCO_SPD, SpeedHandler);
        _commandStation.RegisterOpcode(OpCode.OPC_SL_RD_DATA, SlotDataHandler);
      }
      _address = address;
      // The old slot is cleared so no commands go to the previous loco while the new address is
      // being looked up.
      _slot = null;
      // Address 300 goes out as high 2, low 44, each part under 0x80 as data bytes on the bus must
      // be.
      byte lowByte = (byte)(_address & 0x007F);
      byte highByte = (byte)((_address >> 7) & 0x007F);
      _commandStation.SendPacket(new byte[] { (byte)OpCode.OPC_LOCO_ADR, highByte, lowByte, 0 }); 
    }

    protected override void SetSpeed(int speed) {
      if (_slot.HasValue) {
        // The speed is masked to seven bits so it cannot set the top bit that marks an opcode.
        _commandStation.SendPacket(new byte[] { (byte)OpCode.OPC_LOCO_SPD, _slot.Value, (byte)(speed&0x7F), 0 });
      }
    }

    protected override void SetSpeedSteps(SpeedStep speedSteps) {

    }

    protected override void SetEmergencyStop() {

    }

    protected override void SetDirection(DirectionState dir) {

    }

    protected override void SetFunctionGroup0_4(int function, FunctionState state) {
    }

    protected override void SetFunctionGroup5_8(int function, FunctionState state) {
    }

    protected override void SetFunctionGroup9_12(int function, FunctionState state) {
    }

    protected override void SetFunctionGroup13_16(int function, FunctionState state) {
    }

    protected override void SetFunctionGroup17_20(int function, FunctionState state) {
    }

  }

}
