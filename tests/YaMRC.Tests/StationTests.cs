using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using VelteTix.YaMRC.CommandStation;
using VelteTix.YaMRC.Power;
using VelteTix.YaMRC.Sensor;
using VelteTix.YaMRC.Turnout;
using VelteTix.YaMRC.Util;
using Xunit;

namespace VelteTix.YaMRC.Tests
{
	public class StationTests
	{
		[Theory, InlineData("LocoNet"), InlineData("XpressNet")]
		public void OpensAStationByNameOncePerInstance(string name)
		{
			using (Rig rig = new Rig(name), other = new Rig(name))
			{
				Assert.Equal("VelteTix.YaMRC." + name + ".CommandStation", rig.Station.GetType().FullName);
				// An instance number already in use returns its station even with a null port.
				// Each Rig's own number gives a separate station, and an unknown name gives null.
				Assert.Same(rig.Station, YaMRC.GetCommandStationInstance(name, null, rig.Instance));
				Assert.NotSame(rig.Station, other.Station);
			}
			Assert.Null(YaMRC.GetCommandStationInstance("P50BX", "COM1"));
		}

		[Fact]
		public void CommPortTakesItsOptionsWithDefaultsForEmptyFields()
		{
			using (StandIn.Station standIn = new StandIn.Station("LocoNet"))
			{
				// The fields after the port name are baud, parity, data bits, stop bits and
				// handshake, and the names are matched whatever their case.
				using (SerialPort port = Communication.CommPort(standIn.PortName + ":9600:even:7:TWO:none"))
					Assert.Equal(new object[] { true, 9600, Parity.Even, 7, StopBits.Two, Handshake.None },
						new object[] { port.IsOpen, port.BaudRate, port.Parity, port.DataBits, port.StopBits, port.Handshake });
				// Commas also separate fields here, and empty or missing fields take the defaults
				// listed: 19200, 8 data bits, one stop bit and RequestToSend.
				using (SerialPort port = Communication.CommPort(standIn.PortName + ",,odd"))
					Assert.Equal(new object[] { standIn.PortName, 19200, Parity.Odd, 8, StopBits.One, Handshake.RequestToSend },
						new object[] { port.PortName, port.BaudRate, port.Parity, port.DataBits, port.StopBits, port.Handshake });
			}
		}

		[Theory]
		[InlineData("LocoNet", new byte[] { 0xB2, 0x10, 0x20, 0x7D }, new byte[] { 0xB2, 0x10, 0x20, 0x7D })]
		[InlineData("XpressNet", new byte[] { 0x21, 0x81, 0xA0 }, new byte[] { 0x61, 0x01, 0x60 })]
		public void PacketsGoOutWithTheirChecksumAndComeInChecked(string name, byte[] sent, byte[] answer)
		{
			using (Rig rig = new Rig(name))
			{
				BlockingCollection<byte[]> arrived = new BlockingCollection<byte[]>(), errors = new BlockingCollection<byte[]>();
				rig.Station.PacketArrived += arrived.Add;
				// This subscriber is added second, so arrived.Add runs before it throws. The bad
				// packet that still arrives later shows that the reader survived the exception.
				rig.Station.PacketArrived += arrival => { throw new InvalidOperationException("a subscriber's fault"); };
				rig.Station.PacketError += errors.Add;
				byte[] packet = (byte[])sent.Clone();
				// Zeroed so that SendPacket has to compute the checksum itself.
				packet[packet.Length - 1] = 0;
				rig.Station.SendPacket(packet);
				Assert.Equal(sent, rig.Next());
				Assert.Equal(answer, Rig.Take(arrived));
				byte[] bad = (byte[])answer.Clone();
				bad[bad.Length - 1] ^= 1;
				rig.StandIn.Write(bad);
				Assert.Equal(bad, Rig.Take(errors));
			}
		}

		[Fact]
		public void XpressNetErrorRepliesRaiseTransmissionError()
		{
			using (Rig rig = new Rig("XpressNet"))
			{
				BlockingCollection<byte[]> errors = new BlockingCollection<byte[]>();
				rig.Station.TransmissionError += errors.Add;
				// Send fills in 01^03=02 and 61^80=E1. Both headers are registered to
				// TransmissionErrorHandler, and the errors keep their order.
				rig.StandIn.Send(0x01, 0x03, 0);
				rig.StandIn.Send(0x61, 0x80, 0);
				Assert.Equal(new byte[] { 0x01, 0x03, 0x02 }, Rig.Take(errors));
				Assert.Equal(new byte[] { 0x61, 0x80, 0xE1 }, Rig.Take(errors));
			}
		}

		[Theory]
		[InlineData("LocoNet", new byte[] { 0x83, 0 }, new byte[] { 0x82, 0 })]
		[InlineData("XpressNet", new byte[] { 0x21, 0x81, 0 }, new byte[] { 0x21, 0x80, 0 })]
		public void QueuedTurnoutOperationsRunInOrder(string name, byte[] first, byte[] second)
		{
			using (Rig rig = new Rig(name))
			{
				Stopwatch watch = Stopwatch.StartNew();
				rig.Station.EnqueueTurnoutOperation(new SendPacketOperation(first));
				rig.Station.EnqueueTurnoutOperation(new SleepOperation(300));
				rig.Station.EnqueueTurnoutOperation(new SendPacketOperation(second));
				// The second packet can only come after the 300 ms sleep, which the elapsed time
				// then confirms.
				rig.Expect(first.Take(first.Length - 1).ToArray());
				rig.Expect(second.Take(second.Length - 1).ToArray());
				Assert.True(watch.ElapsedMilliseconds >= 300);
			}
		}

		[Theory]
		[InlineData("LocoNet", new byte[] { 0x83 }, new byte[] { 0x82 }, new byte[] { 0x82, 0 })]
		[InlineData("XpressNet", new byte[] { 0x21, 0x81 }, new byte[] { 0x21, 0x80 }, new byte[] { 0x61, 0x00, 0 })]
		public void PowerSendsItsCommandsAndFollowsTheReports(string name, byte[] on, byte[] off, byte[] offReport)
		{
			using (Rig rig = new Rig(name))
			{
				IPower power = rig.Station.GetPowerInstance();
				Events events = new Events();
				power.StateChanged += events.Of("StateChanged");
				power.PoweredOn += events.Of("PoweredOn");
				power.PoweredOff += events.Of("PoweredOff");
				// Set to Undetermined first so that On counts as a change and raises StateChanged
				// before PoweredOn.
				power.State = PowerState.Undetermined;
				power.On();
				rig.Expect(on);
				events.Expect("StateChanged", "PoweredOn");
				rig.StandIn.Send(offReport);
				events.Expect("StateChanged", "PoweredOff");
				Assert.Equal(PowerState.Off, power.State);
				power.Off();
				rig.Expect(off);
			}
		}

		[Theory]
		[InlineData("LocoNet", new byte[] { 0xB0, 5, 0x30 }, new byte[] { 0xB0, 5, 0x20 }, new byte[] { 0xB0, 5, 0x10 }, new byte[] { 0xB0, 5, 0x00 })]
		[InlineData("XpressNet", new byte[] { 0x52, 1, 0x8A }, new byte[] { 0x52, 1, 0x82 }, new byte[] { 0x52, 1, 0x8B }, new byte[] { 0x52, 1, 0x83 })]
		public void TurnoutSendsTheAccessoryCommandsAndFollowsTheReports(string name, byte[] throwOn, byte[] throwOff, byte[] closeOn, byte[] closeOff)
		{
			using (Rig rig = new Rig(name))
			{
				ITurnout turnout = rig.Station.GetTurnoutInstance();
				Events events = new Events();
				turnout.StateChanged += events.Of("StateChanged");
				turnout.Thrown += events.Of("Thrown");
				turnout.Closed += events.Of("Closed");
				// For XpressNet, address 6 goes out as group byte 1, which is (6-1)/4, and 0x8A,
				// which is 0x80 | 0x08 for output on | port 1 << 1 | output 0; close uses output
				// 1. For LocoNet, 0x10 is output on and 0x20 marks a throw.
				turnout.Address = 6;
				Stopwatch watch = Stopwatch.StartNew();
				turnout.Throw();
				rig.Expect(throwOn);
				rig.Expect(throwOff);
				// At least 150 ms pass between Throw and its off packet arriving.
				Assert.True(watch.ElapsedMilliseconds >= 150);
				events.Expect("StateChanged", "Thrown");
				Assert.Equal(TurnoutState.Thrown, turnout.State);
				turnout.Close();
				rig.Expect(closeOn);
				rig.Expect(closeOff);
				events.Expect("StateChanged", "Closed");
				Assert.Equal(TurnoutState.Closed, turnout.State);
			}
		}

		[Theory, InlineData("LocoNet"), InlineData("XpressNet")]
		public void SensorFollowsTheReportsOfItsAddressOnly(string name)
		{
			using (Rig rig = new Rig(name))
			{
				ISensor sensor = rig.Station.GetSensorInstance();
				Events events = new Events();
				sensor.StateChanged += events.Of("StateChanged");
				sensor.Activated += events.Of("Activated");
				sensor.Deactivated += events.Of("Deactivated");
				sensor.Address = 5;
				// Sensor 4's report must raise no event, or the names expected next would not
				// match. In XpressNet both sensors share module 0: sensor 4 is sent as 0x48 and
				// sensor 5 as 0x51, with bit 0x10 choosing the nibble.
				rig.StandIn.Sensor(4, true);
				rig.StandIn.Sensor(5, true);
				events.Expect("StateChanged", "Activated");
				Assert.Equal(SensorState.On, sensor.State);
				rig.StandIn.Sensor(5, false);
				events.Expect("StateChanged", "Deactivated");
				Assert.Equal(SensorState.Off, sensor.State);
			}
		}

		[DllImport("libc")] static extern int readlink(string path, byte[] buffer, int size);

		/// <summary>
		/// Reads each link under /proc/self/fd. readlink writes no terminator, so its returned
		/// length bounds the text, and its -1 on failure fails the length check.
		/// </summary>
		static bool IsOpen(string path)
		{
			byte[] buffer = new byte[256];
			return Directory.GetFiles("/proc/self/fd").Any(fd =>
			{
				int length = readlink(fd, buffer, buffer.Length);
				return length > 0 && Encoding.ASCII.GetString(buffer, 0, length) == path;
			});
		}

		[Theory, InlineData("LocoNet"), InlineData("XpressNet")]
		public void DisposeClosesThePort(string name)
		{
			using (Rig rig = new Rig(name))
			{
				Assert.True(IsOpen(rig.StandIn.PortName));
				// The Rig then disposes the station a second time, and XpressNet's Dispose skips
				// that call because _port is null by then.
				rig.Station.Dispose();
				Assert.False(IsOpen(rig.StandIn.PortName));
			}
		}
	}
}
