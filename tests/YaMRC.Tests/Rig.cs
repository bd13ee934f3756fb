using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using VelteTix.YaMRC.CommandStation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelteTix.YaMRC.Tests
{
	/// <summary>
	/// A stand-in station on a pseudo-terminal, and the library's station opened on it by name,
	/// under an instance number of its own.
	/// </summary>
	sealed class Rig : IDisposable
	{
		public const int Timeout = 10000;
		private static int _instances;
		public readonly StandIn.Station StandIn;
		public readonly ICommandStation Station;
		public readonly int Instance = Interlocked.Increment(ref _instances);
		private readonly BlockingCollection<byte[]> _received = new BlockingCollection<byte[]>();

		public Rig(string name)
		{
			StandIn = new StandIn.Station(name);
			StandIn.PacketReceived += _received.Add;
			Station = YaMRC.GetCommandStationInstance(name, StandIn.PortName, Instance);
		}

		/// <summary>Waits for the next item, and fails if none comes in time.</summary>
		public static T Take<T>(BlockingCollection<T> items)
		{
			T item;
			Assert.True(items.TryTake(out item, Timeout), "nothing came in time");
			return item;
		}

		/// <summary>Checks the next packet that the stand-in received, all but its checksum.</summary>
		public void Expect(params byte[] body)
		{
			byte[] packet = Take(_received);
			Assert.Equal(body, packet.Take(packet.Length - 1));
		}

		public byte[] Next() { return Take(_received); }

		public void Dispose()
		{
			Station.Dispose();
			StandIn.Dispose();
		}
	}

	/// <summary>Records the names of the events that it handles, in order.</summary>
	sealed class Events
	{
		private readonly BlockingCollection<string> _names = new BlockingCollection<string>();

		public EventHandler Of(string name) { return (sender, e) => _names.Add(name); }

		public void Expect(params string[] names)
		{
			foreach (string name in names)
				Assert.Equal(name, Rig.Take(_names));
		}
	}
}
