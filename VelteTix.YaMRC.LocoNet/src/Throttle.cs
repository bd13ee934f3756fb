using System;
using System.Collections.Generic;
using VelteTix.YaMRC.Throttle;

namespace VelteTix.YaMRC.LocoNet {
  public class Throttle : AbstractThrottle {

    private CommandStation _commandStation;
    private int? _address = null;
    private byte? _slot = null;
    private byte _status;

    internal Throttle(CommandStation cs) {
      _commandStation = cs;
    }

    private void DirectionF0_4Handler(byte[] packet) {
      // Direction and F0-F4 reports of this slot update the throttle; only changed values raise
      // their events.
      if (_slot == packet[1]) {
        DirectionState direction = ((packet[2] & 0x20) == 0x20) ? DirectionState.Backward : DirectionState.Forward;
        if (_Direction != direction) {
          _Direction = direction;
          OnDirectionChanged(EventArgs.Empty);
        }
        FunctionReport(0, packet[2] & 0x10);
        for (int function = 1; function != 5; function++)
          FunctionReport(function, packet[2] & (1 << (function - 1)));
      }
    }

    private void F5_F8Handler(byte[] packet) {
      if (_slot == packet[1]) {
        for (int function = 5; function != 9; function++)
          FunctionReport(function, packet[2] & (1 << (function - 5)));
      }
    }

    private void FunctionReport(int function, int bit) {
      FunctionState state = (bit != 0) ? FunctionState.On : FunctionState.Off;
      if (_Functions[function] != state) {
        _Functions[function] = state;
        OnFunctionChanged(function, EventArgs.Empty);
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
        _status = packet[3];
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
      if (_slot.HasValue && speedSteps != SpeedStep.Undetermined) {
        // Bits 0-2 of the slot status hold the decoder type: 28 steps 0, 27 steps 1, 14 steps 2,
        // 128 steps 3 (indexed here in SpeedStep's order).
        byte type = new byte[] { 2, 1, 0, 3 }[(int)speedSteps];
        _commandStation.SendPacket(new byte[] { (byte)OpCode.OPC_SLOT_STAT1, _slot.Value, (byte)((_status & 0xF8) | type), 0 });
      }
    }

    protected override void SetEmergencyStop() {
      // Speed 1 is LocoNet's emergency stop.
      if (_slot.HasValue)
        _commandStation.SendPacket(new byte[] { (byte)OpCode.OPC_LOCO_SPD, _slot.Value, 1, 0 });
    }

    protected override void SetDirection(DirectionState dir) {
      // DIRF carries the direction in bit 5 (set for backward), F0 in bit 4 and F1-F4 in bits 0-3.
      if (_slot.HasValue) {
        int dirf = (_Direction == DirectionState.Backward ? 0x20 : 0x00) | (FunctionBits(0, 1) << 4) | FunctionBits(1, 4);
        _commandStation.SendPacket(new byte[] { (byte)OpCode.OPC_LOCO_DIRF, _slot.Value, (byte)dirf, 0 });
      }
    }

    protected override void SetFunctionGroup0_4(int function, FunctionState state) {
      SetDirection(_Direction);
    }

    protected override void SetFunctionGroup5_8(int function, FunctionState state) {
      if (_slot.HasValue)
        _commandStation.SendPacket(new byte[] { (byte)OpCode.OPC_LOCO_SND, _slot.Value, (byte)FunctionBits(5, 4), 0 });
    }

    protected override void SetFunctionGroup9_12(int function, FunctionState state) {
      SendImmediatePacket(0xA0 | FunctionBits(9, 4));
    }

    protected override void SetFunctionGroup13_16(int function, FunctionState state) {
      SendImmediatePacket(0xDE, FunctionBits(13, 8));
    }

    protected override void SetFunctionGroup17_20(int function, FunctionState state) {
      SendImmediatePacket(0xDE, FunctionBits(13, 8));
    }

    /// <summary>
    /// The functions from first on, one bit each from bit 0; Undetermined counts as off.
    /// </summary>
    private int FunctionBits(int first, int count) {
      int bits = 0;
      for (int i = 0; i != count; i++)
        if (_Functions[first + i] == FunctionState.On)
          bits |= 1 << i;
      return bits;
    }

    /// <summary>
    /// Functions above F8 have no slot message, so they go out as a DCC packet for this loco's
    /// address in OPC_IMM_PACKET: REPS holds the DCC byte count in bits 4-6, each IMn the low seven
    /// bits of DCC byte n and bit n-1 of DHI its top bit.
    /// </summary>
    private void SendImmediatePacket(params int[] instruction) {
      if (_slot.HasValue) {
        List<int> dcc = new List<int>();
        if (_address < 128)
          dcc.Add(_address.Value);
        else {
          dcc.Add(0xC0 | (_address.Value >> 8));
          dcc.Add(_address.Value & 0xFF);
        }
        dcc.AddRange(instruction);
        byte[] packet = new byte[] { (byte)OpCode.OPC_IMM_PACKET, 0x0B, 0x7F, (byte)(dcc.Count << 4), 0, 0, 0, 0, 0, 0, 0 };
        for (int i = 0; i != dcc.Count; i++) {
          packet[4] |= (byte)((dcc[i] >> 7) << i);
          packet[5 + i] = (byte)(dcc[i] & 0x7F);
        }
        _commandStation.SendPacket(packet);
      }
    }

  }

}
