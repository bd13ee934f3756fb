using System;
using System.Collections.Generic;
using VelteTix.YaMRC.CommandStation;

namespace VelteTix.YaMRC.XpressNet
{
	class CommandStation : AbstractCommandStation
	{

		static System.Threading.Thread _turnoutThread;
		private System.IO.Ports.SerialPort  _port;
		private System.Threading.Thread _commThread;
		private ByteDictionary _messages=new ByteDictionary();
		public CommandStation(string options)
		{
			PacketArrived += OnPacketArrived;
			_port = Util.Communication.CommPort(options);

			// Background thread, so it never keeps the process alive.
			_commThread = new System.Threading.Thread(CommThread);
			_commThread.IsBackground = true;
			_commThread.Start();
			RegisterMessage(new byte[] { 0x01, 0x03 }, TransmissionErrorHandler);
			RegisterMessage(new byte[] { 0x61, 0x80 }, TransmissionErrorHandler);
		}

		public override void Dispose()
		{
			if (_port != null)
			{
				_commThread.Abort();
				_commThread.Join(1000);
				_commThread = null;
				_port.Close();
				_port = null;
				_messages.Clear();
			}
		}

		public override YaMRC.Throttle.IThrottle GetThrottleInstance()
		{
			return new Throttle(this);
		}

		public override YaMRC.Turnout.ITurnout GetTurnoutInstance()
		{
			return new Turnout(this);
		}

		public override YaMRC.Power.IPower GetPowerInstance()
		{
			return new Power(this);
		}

		public override YaMRC.Sensor.ISensor GetSensorInstance()
		{
			return new Sensor(this);
		}

		public override void SendPacket(byte[] packet)
		{
			byte checkSum = 0;
			// XOR of every byte but the last, stored in the last. For example, {0x21, 0x81, 0}
			// becomes {0x21, 0x81, 0xA0}.
			for (int i = 0; i != packet.Length - 1; i++) checkSum ^= packet[i];
			packet[packet.Length - 1] = checkSum;
			// Callers from several threads would otherwise interleave bytes of different packets.
			lock (_port)
			{
				_port.Write(packet, 0, packet.Length);
			}
			// Paces consecutive packets by at least 10 ms per sender.
			System.Threading.Thread.Sleep(10);
		}

        static YaMRC.Turnout.TurnoutQueue _turnoutQueue = new YaMRC.Turnout.TurnoutQueue();

        protected override YaMRC.Turnout.TurnoutQueue TurnoutQueue
        {
            get
            {
                // Static queue and thread, started once on first use and shared by all instances;
                // the lock lets only the first caller start it.
                lock (_turnoutQueue)
                {
                    if (_turnoutThread == null)
                        _turnoutThread = StartTurnoutThread(_turnoutQueue);
                }
                return _turnoutQueue;
            }
        }

		// The reader thread looks handlers up, so every use of _messages takes its lock.
		internal void RegisterMessage(byte[] message, PacketHandler handler)
		{
			lock (_messages) _messages.Add(message,handler);
		}

		internal void UnregisterMessage(byte[] message, PacketHandler handler)
		{
			lock (_messages) _messages.Remove(message,handler);
		}

		private void CommThread()
		{
			try
			{
				List<byte> packet = new List<byte>(8);
				bool isStarted = false;
				byte len = 1;
				// A gap longer than 250 ms drops any partial packet, which resynchronises on the
				// next header byte.
				_port.ReadTimeout = 250;
				while (true)
				{
					byte b;
					try
					{
						b = (byte)_port.ReadByte();
					}
					catch (TimeoutException)
					{
						packet.Clear();
						isStarted = false;
						continue;
					}
					if (!isStarted)
					{
						isStarted = true;
						// The low three bits of the header give the data byte count, and 2 more
						// cover the header and checksum. For example, 0x61 gives a 3-byte packet.
						len = (byte)((b & 0x07) + 2);
					}
					packet.Add(b);
					if (packet.Count == len)
					{
						byte checkSum = 0;
						for (int i = 0; i != packet.Count - 1; i++) checkSum ^= packet[i];
						// Packets with a bad checksum are reported and never routed to handlers. A
						// handler's exception is reported and reading goes on.
						try
						{
							if (checkSum == packet[packet.Count - 1]) FirePacketArrived(packet.ToArray());
							else FirePacketError(packet.ToArray());
						}
						catch (Exception e) when (!(e is System.Threading.ThreadAbortException))
						{
							Console.Error.WriteLine(e);
						}
						packet.Clear();
						isStarted = false;
					}
				}
			}
			catch (Exception e) when (!(e is System.Threading.ThreadAbortException))
			{
				Console.Error.WriteLine(e);
			}
			// Any other exception, such as the port's, ends reading, is reported and closes the
			// port. A thread abort skips this, so Dispose closes the port itself.
			try
			{
				_port.Close();
				_port.Dispose();
			}
			catch (Exception)
			{}
		}

		private void OnPacketArrived(byte[] packet)
		{
			PacketHandler h;
			lock (_messages) h = _messages[packet];
			if (h!=null) h(packet);
		}

		private void TransmissionErrorHandler(byte[] packet)
		{
			FireTransmissionError(packet);
		}

	}
}
