/*
 * Follows one sensor address by listening for input reports and taking its on/off state from bit 4
 * of the report's second data byte.
 */
using VelteTix.YaMRC.Sensor;
using VelteTix.YaMRC.Util;

namespace VelteTix.YaMRC.LocoNet {
  internal class Sensor : AbstractSensor {

    private CommandStation _commandStation;
    private int? _address = null;

    internal Sensor(CommandStation cs) {
      _commandStation = cs;
    }

    private void SensorHandler(byte[] packet) {
      // Byte 1's seven bits and byte 2's low four form a number that is doubled, with byte 2's bit
      // 5 as the low bit; e.g. 3 and 0x21 give 263, which is zero-based address 264.
      int id = (packet[1] + ((packet[2] & 0x0F) << 7 & 0xFFF8) << 1) + ((packet[2] & 0x20) == 0x20 ? 1 : 0);
      if (id == _address) {
        _State = ((packet[2] & 0x10) == 0x10) ? SensorState.On : SensorState.Off;
        OnStateChanged(null);
      }
    }

    protected override void SelectAddress(int address) {
      if (_address.HasValue)
        _commandStation.UnregisterOpcode(OpCode.OPC_INPUT_REP, SensorHandler);
      _address = address-1;
      _commandStation.RegisterOpcode(OpCode.OPC_INPUT_REP, SensorHandler);
    }

  }

}
