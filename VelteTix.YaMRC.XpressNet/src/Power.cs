/*
 * Mirrors track power: replies 0x61 0x00 and 0x61 0x01 set the state to Off or On and raise the
 * change event. SetPower only sends a request, so the state changes only when a reply arrives.
 */
using VelteTix.YaMRC;
using VelteTix.YaMRC.CommandStation;
using VelteTix.YaMRC.Power;

namespace VelteTix.YaMRC.XpressNet
{
	class Power : AbstractPower
	{

		private CommandStation _commandStation;

		internal Power(CommandStation cs)
		{
			_commandStation = cs;
			_commandStation.RegisterMessage(new byte[] { 0x61, 0x00 }, PowerOffHandler);
			_commandStation.RegisterMessage(new byte[] { 0x61, 0x01 }, PowerOnHandler);
		}

		private void PowerOffHandler(byte[] packet)
		{
			_State = PowerState.Off;
			OnStateChanged(null);
		}

		private void PowerOnHandler(byte[] packet)
		{
			_State = PowerState.On;
			OnStateChanged(null);
		}

		protected override void SetPower(PowerState state)
		{
			// Undetermined has no packet of its own, so that request sends nothing.
			if (state == PowerState.Undetermined) return;
			// Off sends 0x80, and any other state sends 0x81.
			_commandStation.SendPacket(new byte[] { 0x21, (byte)(state == PowerState.Off ? 0x80 : 0x81), 0 });
		}

	}

}
