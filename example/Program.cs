// YaMRC's example: opens a command station by name and uses each of its parts once, as a caller
// would, printing every event that it hears.
using System;
using System.Threading;
using VelteTix.YaMRC.CommandStation;
using VelteTix.YaMRC.Power;
using VelteTix.YaMRC.Sensor;
using VelteTix.YaMRC.Throttle;
using VelteTix.YaMRC.Turnout;

namespace VelteTix.YaMRC.Example
{
	class Program
	{
		static int Main(string[] args)
		{
			// Exit codes are 2 for wrong usage, 1 for an unknown station name and 0 after a normal
			// run.
			if (args.Length != 2)
			{
				Console.WriteLine("usage: Example.exe LocoNet|XpressNet PORT[:baud:parity:databits:stopbits:handshake]");
				return 2;
			}
			// A null result is taken to mean that no station has that name.
			ICommandStation station = YaMRC.GetCommandStationInstance(args[0], args[1]);
			if (station == null)
			{
				Console.WriteLine("No command station named " + args[0] + " was found.");
				return 1;
			}
			// The station is disposed when this block ends, after the Enter below, so events print
			// only until then.
			using (station)
			{
				IPower power = station.GetPowerInstance();
				// Each handler reads the current value from its object, not from the event
				// arguments.
				power.StateChanged += (sender, e) => Console.WriteLine("power: " + power.State);
				Console.WriteLine("> power on");
				power.On();

				IThrottle throttle = station.GetThrottleInstance();
				throttle.SpeedChanged += (sender, e) => Console.WriteLine("throttle: speed " + throttle.Speed);
				throttle.DirectionChanged += (sender, e) => Console.WriteLine("throttle: " + throttle.Direction);
				throttle.LightChanged += (sender, e) => Console.WriteLine("throttle: light " + throttle.Light);
				// FunctionChanged is indexed by function number, so only changes to F2 print here.
				throttle.FunctionChanged[2] += (sender, e) => Console.WriteLine("throttle: F2 " + throttle.Functions[2]);
				Console.WriteLine("> throttle address 3");
				throttle.Address = 3;
				// LocoNet learns the throttle's slot from the station's answer to the address.
				Thread.Sleep(1000);
				Console.WriteLine("> throttle speed 40, forward, light on, F2 on");
				throttle.Speed = 40;
				throttle.Forward();
				throttle.Light = FunctionState.On;
				throttle.Functions[2] = FunctionState.On;
				// EmergencyStop returns a value, which is printed here as the speed it stopped
				// from.
				Console.WriteLine("> throttle emergency stop, from speed " + throttle.EmergencyStop());
				Console.WriteLine("throttle " + throttle.Address + ": " + throttle.Direction + ", light " + throttle.Light + ", F2 " + throttle.Functions[2]);

				ITurnout turnout = station.GetTurnoutInstance();
				turnout.StateChanged += (sender, e) => Console.WriteLine("turnout " + turnout.Address + ": " + turnout.State);
				// The address is set before Throw and Close, which act on it.
				turnout.Address = 6;
				Console.WriteLine("> turnout 6 throw, then close");
				turnout.Throw();
				turnout.Close();

				ISensor sensor = station.GetSensorInstance();
				sensor.StateChanged += (sender, e) => Console.WriteLine("sensor " + sensor.Address + ": " + sensor.State);
				sensor.Address = 5;
				Console.WriteLine("> sensor 5 listens: type \"sensor 5 on\" at the station; Enter here stops");
				Console.ReadLine();
			}
			return 0;
		}
	}
}
