using VelteTix.YaMRC.CommandStation;
using VelteTix.YaMRC.Throttle;

namespace VelteTix.YaMRC.XpressNet
{
	public class Throttle : AbstractThrottle
	{

		private CommandStation _commandStation;
		int _address = 3;

		internal Throttle(CommandStation cs)
		{
			_commandStation = cs;
		}

		protected override void SelectAddress(int address)
		{
			// XpressNet carries the loco address as it is, as the default of 3 above does.
			_address = address;
		}

		protected override void SetSpeed(int speed)
		{
			SendSpeedAndDir();
		}

		protected override void SetSpeedSteps(SpeedStep speedSteps)
		{
			// XpressNet carries the step mode in the speed command.
			SendSpeedAndDir();
		}

		protected override void SetEmergencyStop()
		{
			// Emergency stop of this loco alone.
			_commandStation.SendPacket(new byte[] { 0x92, AddressHigh(), AddressLow(), 0 });
		}

		protected override void SetDirection(DirectionState dir)
		{
			SendSpeedAndDir();
		}

		protected override void SetFunctionGroup0_4(int function, FunctionState state)
		{
			// F0 in bit 4, F4-F1 in bits 3-0.
			SendFunctionGroup(0x20, (FunctionBits(0, 1) << 4) | FunctionBits(1, 4));
		}

		protected override void SetFunctionGroup5_8(int function, FunctionState state)
		{
			SendFunctionGroup(0x21, FunctionBits(5, 4));
		}

		protected override void SetFunctionGroup9_12(int function, FunctionState state)
		{
			SendFunctionGroup(0x22, FunctionBits(9, 4));
		}

		protected override void SetFunctionGroup13_16(int function, FunctionState state)
		{
			// F13-F20 share one group, F20-F13 in bits 7-0.
			SendFunctionGroup(0x23, FunctionBits(13, 8));
		}

		protected override void SetFunctionGroup17_20(int function, FunctionState state)
		{
			SendFunctionGroup(0x23, FunctionBits(13, 8));
		}

		/// <summary>
		/// The functions from first on, one bit each from bit 0; Undetermined counts as off.
		/// </summary>
		private int FunctionBits(int first, int count)
		{
			int bits = 0;
			for (int i = 0; i != count; i++)
				if (_Functions[first + i] == FunctionState.On) bits |= 1 << i;
			return bits;
		}

		private void SendFunctionGroup(byte group, int bits)
		{
			_commandStation.SendPacket(new byte[] { 0xe4, group, AddressHigh(), AddressLow(), (byte)bits, 0 });
		}

		private byte AddressHigh()
		{
			// Short addresses (below 100) have a high byte of 0. A long one takes its high byte plus
			// 0xC0, since the shift binds looser than the addition. For example, address 1000
			// (0x3E8) gives 0x300 + 0xC000 = 0xC300, which yields 0xC3.
			return (byte)(_address < 100 ? 0 : (_address & 0xFF00) + (0xC000) >> 8 & 0xFF);
		}

		private byte AddressLow()
		{
			return (byte)(_address & 0xFF);
		}

		private void SendSpeedAndDir()
		{
			// Falls back to the 128-step code when the mode matches no case.
			byte speedStep = 0x13;
			switch (_SpeedSteps)
			{
				case SpeedStep.Steps14:
					speedStep = 0x10;
					break;
				case SpeedStep.Steps27:
					speedStep = 0x11;
					break;
				case SpeedStep.Steps28:
					speedStep = 0x12;
					break;
				case SpeedStep.Steps128:
					speedStep = 0x13;
					break;
			}
			// Bit 7 carries the direction and the low seven bits the speed. Speeds above 127 are
			// masked. The final zero is the checksum slot.
			_commandStation.SendPacket(new byte[] { 0xe4, speedStep, AddressHigh(), AddressLow(), (byte)((_Direction == DirectionState.Forward ? 0 : 0x80) | (_Speed & 0x7f)), 0 });
			// heartbeat
			_commandStation.SendPacket(new byte[] { 0xe3, 0, AddressHigh(), AddressLow(), 0 });
		}

	}

}
