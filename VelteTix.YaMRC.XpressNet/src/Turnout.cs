/*
 * Reports and sets one turnout. Replies starting with 0x42 and the group number carry four
 * turnouts at two bits each, and SetTurnout sends a 0x52 command for the turnout's position.
 * SelectAddress moves the registration to the new address's group.
 */
using VelteTix.YaMRC.CommandStation;
using VelteTix.YaMRC.Turnout;

namespace VelteTix.YaMRC.XpressNet
{
	class Turnout : AbstractTurnout
	{

		private CommandStation _commandStation;
		private int? _address=null;

		internal Turnout(CommandStation cs)
		{
			_commandStation = cs;
		}

		private void TurnoutHandler(byte[] packet)
		{
			// Here bit 0x40 must be clear. For example, address 7 becomes 6, which gives group 1,
			// the upper nibble (0x10) and bits 0-1.
			int nibble = ((_address % 4) & 0x2) == 0 ? 0 : 0x10;
			if ((packet[2] & 0x40) != 0 || (packet[2] & 0x10) != nibble)
				return;
			int state=0;
			if ((_address % 4 & 1) == 0) state = packet[2] & 3;
			else state = (packet[2] & 0x0C) >> 2;
			// Values 0 and 3 leave the state unchanged.
			if (state != 0 && state!=3)
			{
				_State = state == 1 ? TurnoutState.Thrown : TurnoutState.Closed;
				OnStateChanged(null);
			}
		}

		protected override void SelectAddress(int address)
		{
			if (_address != null) _commandStation.UnregisterMessage(new byte[] { 0x42, (byte)(_address / 4) }, TurnoutHandler);
			_address = address-1;
			_commandStation.RegisterMessage(new byte[] { 0x42, (byte)(_address / 4) }, TurnoutHandler);
		}

		protected override void SetTurnout(TurnoutState state)
		{
			byte high = (byte)(_address / 4);
			// For example, address 6 (5 here) gives high 1 and low 2, and closed adds 1.
			byte low = (byte)((_address % 4)<<1);
			_commandStation.SendPacket(new byte[] { 0x52, high, (byte)(0x88 + low + (state == TurnoutState.Closed ? 1 : 0)), 0 });
			// The caller is blocked for 150 ms, and then the same command is sent again with 0x08
			// cleared.
			System.Threading.Thread.Sleep(150);
			_commandStation.SendPacket(new byte[] { 0x52, high, (byte)(0x80 + low + (state == TurnoutState.Closed ? 1 : 0)), 0 });
		}
	}
}
