using System.Collections.Concurrent;
using VelteTix.YaMRC.Throttle;
using Xunit;

namespace VelteTix.YaMRC.Tests
{
	public class LocoNetThrottleTests
	{
		/// <summary>A throttle on this address, once it has learned its slot from the slot data reply.</summary>
		static IThrottle Throttle(Rig rig, int address)
		{
			// Subscribed before the address is set, so the reply can't pass unseen. Address 300
			// goes out as 2 and 0x2C, its high and low seven bits.
			BlockingCollection<byte[]> slotData = new BlockingCollection<byte[]>();
			rig.Station.PacketArrived += packet => { if (packet[0] == 0xE7) slotData.Add(packet); };
			IThrottle throttle = rig.Station.GetThrottleInstance();
			throttle.Address = address;
			rig.Expect(0xBF, (byte)(address >> 7), (byte)(address & 0x7F));
			Rig.Take(slotData);
			return throttle;
		}

		[Fact]
		public void ThrottleCommandsGoToItsSlot()
		{
			using (Rig rig = new Rig("LocoNet"))
			{
				IThrottle throttle = Throttle(rig, 3);
				// A speed of 200 is expected to go out as 126. In DIRF, 0x20 is backward, 0x10 the
				// light and 0x02 F2. The A2 byte starts at F5, so 0x02 there is F6.
				throttle.Speed = 200;
				rig.Expect(0xA0, 1, 126);
				throttle.Backward();
				rig.Expect(0xA1, 1, 0x20);
				throttle.Light = FunctionState.On;
				rig.Expect(0xA1, 1, 0x30);
				throttle.Functions[2] = FunctionState.On;
				rig.Expect(0xA1, 1, 0x32);
				throttle.Functions[6] = FunctionState.On;
				rig.Expect(0xA2, 1, 0x02);
				throttle.EmergencyStop();
				rig.Expect(0xA0, 1, 1);
				throttle.SpeedSteps = SpeedStep.Steps128;
				rig.Expect(0xB5, 1, 0x33);
				// Undetermined must send nothing, since the next packet expected is Forward's
				// 0x12, which drops 0x20 and keeps the light and F2.
				throttle.SpeedSteps = SpeedStep.Undetermined;
				throttle.Forward();
				rig.Expect(0xA1, 1, 0x12);
			}
		}

		/// <summary>
		/// One short and one long address, each with a function from F9 up.
		/// </summary>
		[Theory]
		[InlineData(3, 13, new byte[] { 0xED, 0x0B, 0x7F, 0x30, 0x02, 0x03, 0x5E, 0x01, 0, 0 })]
		[InlineData(300, 9, new byte[] { 0xED, 0x0B, 0x7F, 0x30, 0x05, 0x41, 0x2C, 0x21, 0, 0 })]
		public void FunctionsAboveF8GoOutAsADccPacket(int address, int function, byte[] packet)
		{
			using (Rig rig = new Rig("LocoNet"))
			{
				IThrottle throttle = Throttle(rig, address);
				throttle.Functions[function] = FunctionState.On;
				rig.Expect(packet);
			}
		}

		[Fact]
		public void ReportsOfItsSlotUpdateTheThrottle()
		{
			using (Rig rig = new Rig("LocoNet"))
			{
				IThrottle throttle = Throttle(rig, 3);
				Events events = new Events();
				throttle.DirectionChanged += events.Of("Direction");
				throttle.LightChanged += events.Of("Light");
				throttle.FunctionChanged[2] += events.Of("F2");
				throttle.FunctionChanged[6] += events.Of("F6");
				// The slot 2 reports must raise no event. Slot 1's reports then set backward,
				// light, F2 and F6, leaving F1 and F5 off.
				rig.StandIn.Send(0xA1, 2, 0x32, 0);
				rig.StandIn.Send(0xA2, 2, 0x02, 0);
				rig.StandIn.Send(0xA1, 1, 0x32, 0);
				rig.StandIn.Send(0xA2, 1, 0x02, 0);
				events.Expect("Direction", "Light", "F2", "F6");
				Assert.Equal(DirectionState.Backward, throttle.Direction);
				Assert.Equal(new[] { FunctionState.On, FunctionState.Off, FunctionState.On, FunctionState.Off, FunctionState.On },
					new[] { throttle.Light, throttle.Functions[1], throttle.Functions[2], throttle.Functions[5], throttle.Functions[6] });
			}
		}
	}

	public class XpressNetThrottleTests
	{
		[Fact]
		public void ThrottleSendsSpeedStepsStopAndFunctions()
		{
			using (Rig rig = new Rig("XpressNet"))
			{
				IThrottle throttle = rig.Station.GetThrottleInstance();
				throttle.Address = 4;
				// An E3 00 packet for the address follows each speed change. The first speed byte,
				// 0x94, is 20 with 0x80 set; Forward then sends 20 alone.
				throttle.Speed = 20;
				rig.Expect(0xE4, 0x13, 0, 4, 0x94);
				rig.Expect(0xE3, 0, 0, 4);
				throttle.Direction = DirectionState.Forward;
				rig.Expect(0xE4, 0x13, 0, 4, 20);
				rig.Expect(0xE3, 0, 0, 4);
				throttle.SpeedSteps = SpeedStep.Steps28;
				rig.Expect(0xE4, 0x12, 0, 4, 20);
				rig.Expect(0xE3, 0, 0, 4);
				throttle.EmergencyStop();
				rig.Expect(0x92, 0, 4);
				// Function groups keep earlier bits: light 0x10 plus F3 0x04 gives 0x14, and F20's
				// 0x80 keeps F13's 0x01.
				throttle.Light = FunctionState.On;
				rig.Expect(0xE4, 0x20, 0, 4, 0x10);
				throttle.Functions[3] = FunctionState.On;
				rig.Expect(0xE4, 0x20, 0, 4, 0x14);
				throttle.Functions[6] = FunctionState.On;
				rig.Expect(0xE4, 0x21, 0, 4, 0x02);
				throttle.Functions[12] = FunctionState.On;
				rig.Expect(0xE4, 0x22, 0, 4, 0x08);
				throttle.Functions[13] = FunctionState.On;
				rig.Expect(0xE4, 0x23, 0, 4, 0x01);
				throttle.Functions[20] = FunctionState.On;
				rig.Expect(0xE4, 0x23, 0, 4, 0x81);
				// 1000 is 0x03E8, and 0xC0 is added to its high byte, giving C3 E8.
				throttle.Address = 1000;
				throttle.EmergencyStop();
				rig.Expect(0x92, 0xC3, 0xE8);
			}
		}
	}
}
