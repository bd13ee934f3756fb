/*
 * Reports one feedback input from group replies whose first two bytes are 0x42 and the group
 * number. SelectAddress moves the handler's registration to the new address's group.
 */
using VelteTix.YaMRC.CommandStation;
using VelteTix.YaMRC.Sensor;

namespace VelteTix.YaMRC.XpressNet
{
	class Sensor : AbstractSensor
	{

		private CommandStation _commandStation;
		private int? _address=null;

		internal Sensor(CommandStation cs)
		{
			_commandStation = cs;
			
		}

		private void SensorHandler(byte[] packet)
		{
			// A group holds eight inputs, four per nibble. For example, address 13 becomes 12,
			// which gives group 1, the upper nibble (0x10) and bit 0.
			int nibble = ((_address % 8) & 0x4) == 0 ? 0 : 0x10;
			if (((packet[2] & 0x40) == 0) || ((packet[2] & 0x10) != nibble))
				return;
			switch (_address % 4)
			{
				case 0:
					_State = (packet[2] & 1) == 0 ? SensorState.Off : SensorState.On;
					break;
				case 1:
					_State = (packet[2] & 2) == 0 ? SensorState.Off : SensorState.On;
					break;
				case 2:
					_State = (packet[2] & 4) == 0 ? SensorState.Off : SensorState.On;
					break;
				case 3:
					_State = (packet[2] & 8) == 0 ? SensorState.Off : SensorState.On;
					break;
			}
			OnStateChanged(null);
		}

		protected override void SelectAddress(int address)
		{
			if (_address != null) _commandStation.UnregisterMessage(new byte[] { 0x42, (byte)(_address / 8) }, SensorHandler);
			// The 1-based address is stored 0-based.
			_address = address-1;
			_commandStation.RegisterMessage(new byte[] { 0x42, (byte)(_address / 8) }, SensorHandler);
		}

	}

}
