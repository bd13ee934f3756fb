// Stand-in for a model railway's command station, a device that this machine lacks. It makes a
// pseudo-terminal, prints the path of its serial end, and answers there as a LocoNet or an
// XpressNet station, as its first argument says. It checks and prints each packet it receives.
// A line "sensor N on" or "sensor N off" on its standard input sends the report of sensor N.
// The tests use the Station class in-process.
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace StandIn
{
	public class Station : IDisposable
	{
		[DllImport("libc")] static extern int grantpt(int fd);
		[DllImport("libc")] static extern int unlockpt(int fd);
		[DllImport("libc")] static extern IntPtr ptsname(int fd);
		[DllImport("libc")] static extern void cfmakeraw(byte[] termios);
		[DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
		[DllImport("libc")] static extern int tcsetattr(int fd, int action, byte[] termios);
		[DllImport("libc")] static extern int poll(ref PollFd fd, uint count, int timeout);

		private struct PollFd
		{
			public int Fd;
			public short Events;
			public short Revents;
		}

		private readonly FileStream _master;
		private readonly int _fd;
		private readonly Thread _reader;
		private readonly bool _locoNet;
		private volatile bool _disposed;
		private readonly Dictionary<int, byte> _slots = new Dictionary<int, byte>();
		// XpressNet feedback nibbles, two a module or turnout group, kept so that a report keeps the
		// other inputs or turnouts of its nibble as they were.
		private readonly byte[] _inputs = new byte[512];
		private readonly byte[] _turnouts = new byte[512];

		public string PortName { get; private set; }

		/// <summary>Raised on the reader thread for every packet received, with a bad checksum too.</summary>
		public event Action<byte[]> PacketReceived;

		public Station(string protocol)
		{
			_locoNet = string.Equals(protocol, "LocoNet", StringComparison.OrdinalIgnoreCase);
			if (!_locoNet && !string.Equals(protocol, "XpressNet", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("protocol must be LocoNet or XpressNet");
			_master = new FileStream("/dev/ptmx", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			_fd = _master.SafeFileHandle.DangerousGetHandle().ToInt32();
			byte[] termios = new byte[256];
			if (grantpt(_fd) != 0 || unlockpt(_fd) != 0 || tcgetattr(_fd, termios) != 0)
				throw new IOException("cannot set up a pseudo-terminal");
			cfmakeraw(termios);
			tcsetattr(_fd, 0, termios);
			PortName = Marshal.PtrToStringAnsi(ptsname(_fd));
			_reader = new Thread(Read);
			_reader.IsBackground = true;
			_reader.Start();
		}

		/// <summary>The reader closes the pseudo-terminal, so that no read meets a reused descriptor.</summary>
		public void Dispose()
		{
			_disposed = true;
			_reader.Join();
		}

		/// <summary>Writes the bytes as they are.</summary>
		public void Write(params byte[] bytes)
		{
			Console.WriteLine("-> " + BitConverter.ToString(bytes));
			lock (_master)
			{
				_master.Write(bytes, 0, bytes.Length);
				_master.Flush();
			}
		}

		/// <summary>Fills in the last byte with the protocol's checksum and writes the packet.</summary>
		public void Send(params byte[] packet)
		{
			packet[packet.Length - 1] = 0;
			packet[packet.Length - 1] = (byte)(Xor(packet) ^ (_locoNet ? 0xFF : 0));
			Write(packet);
		}

		/// <summary>Sends the report of sensor address (numbered from 1, as YaMRC numbers it).</summary>
		public void Sensor(int address, bool on)
		{
			int id = address - 1;
			if (_locoNet)
			{
				Send(0xB2, (byte)((id >> 1) & 0x7F), (byte)(((id >> 8) & 0x0F) | ((id & 1) << 5) | (on ? 0x10 : 0)), 0);
				return;
			}
			int nibble = id / 4;
			int bit = 1 << (id % 4);
			_inputs[nibble] = (byte)(on ? _inputs[nibble] | bit : _inputs[nibble] & ~bit);
			Send(0x42, (byte)(id / 8), (byte)(0x40 | ((nibble & 1) << 4) | _inputs[nibble]), 0);
		}

		/// <summary>Carries out a line typed at the stand-in: "sensor N on" or "sensor N off".</summary>
		public void Command(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int address;
			if (words.Length == 3 && words[0] == "sensor" && int.TryParse(words[1], out address) && address > 0
				&& (words[2] == "on" || words[2] == "off"))
				Sensor(address, words[2] == "on");
			else
				Console.WriteLine("type: sensor N on | sensor N off");
		}

		private static byte Xor(byte[] packet)
		{
			byte x = 0;
			foreach (byte b in packet) x ^= b;
			return x;
		}

		private void Read()
		{
			byte[] buffer = new byte[256];
			List<byte> packet = new List<byte>();
			int length = 0;
			while (!_disposed)
			{
				PollFd readable = new PollFd { Fd = _fd, Events = 1 };
				if (poll(ref readable, 1, 100) != 1)
					continue;
				int count = 0;
				try
				{
					count = _master.Read(buffer, 0, buffer.Length);
				}
				catch (IOException)
				{
				}
				if (count == 0)
				{
					// No serial end is open (EIO): wait until the library opens it.
					packet.Clear();
					Thread.Sleep(50);
					continue;
				}
				for (int i = 0; i != count; i++)
				{
					byte b = buffer[i];
					if (_locoNet ? (b & 0x80) != 0 : packet.Count == 0)
					{
						// A packet starts. A LocoNet opcode's bits 6-5 give its length (0: the next
						// byte does), an XpressNet header's bits 2-0 its count of data bytes.
						packet.Clear();
						length = _locoNet ? new[] { 2, 4, 6, 0 }[(b >> 5) & 3] : (b & 0x07) + 2;
					}
					else if (packet.Count == 0)
						continue;
					packet.Add(b);
					if (length == 0 && packet.Count == 2)
						length = b;
					if (packet.Count == length)
					{
						Receive(packet.ToArray());
						packet.Clear();
					}
				}
			}
			_master.Dispose();
		}

		private void Receive(byte[] packet)
		{
			bool valid = Xor(packet) == (_locoNet ? 0xFF : 0);
			Console.WriteLine("<- " + BitConverter.ToString(packet) + (valid ? "" : " (bad checksum)"));
			if (PacketReceived != null) PacketReceived(packet);
			if (!valid) return;
			if (_locoNet)
			{
				// The bus echoes every packet to its sender.
				Write(packet);
				if (packet[0] == 0xBF)
				{
					int address = (packet[1] << 7) | packet[2];
					if (!_slots.ContainsKey(address)) _slots[address] = (byte)(_slots.Count + 1);
					// OPC_SL_RD_DATA: slot, status (in use, 28 steps), address low, speed, DIRF,
					// track, SS2, address high, SND, ID1, ID2.
					Send(0xE7, 0x0E, _slots[address], 0x30, packet[2], 0, 0, 0, 0, packet[1], 0, 0, 0, 0);
				}
			}
			else if (packet[0] == 0x21 && (packet[1] == 0x80 || packet[1] == 0x81))
				Send(0x61, (byte)(packet[1] & 1), 0);
			else if (packet[0] == 0x52 && (packet[2] & 0x08) != 0)
			{
				// Accessory output on: report the turnout's new position (1 for output 0, 2 for
				// output 1) in its half of the group, the other turnout of that half kept.
				int port = (packet[2] >> 1) & 3;
				int nibble = packet[1] * 2 + port / 2;
				int shift = (port & 1) * 2;
				_turnouts[nibble] = (byte)((_turnouts[nibble] & ~(3 << shift)) | ((1 + (packet[2] & 1)) << shift));
				Send(0x42, packet[1], (byte)(((port / 2) << 4) | _turnouts[nibble]), 0);
			}
		}

		public static void Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("usage: StandInStation.exe LocoNet|XpressNet");
				return;
			}
			using (Station station = new Station(args[0]))
			{
				Console.WriteLine(station.PortName);
				string line;
				while ((line = Console.ReadLine()) != null)
					station.Command(line);
			}
		}
	}
}
