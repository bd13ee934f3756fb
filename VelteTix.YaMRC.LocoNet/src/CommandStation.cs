using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using VelteTix.YaMRC.CommandStation;
using VelteTix.YaMRC.Throttle;
using VelteTix.YaMRC.Turnout;
using VelteTix.YaMRC.Util;
using VelteTix.YaMRC.Power;
using VelteTix.YaMRC.Sensor;

namespace VelteTix.YaMRC.LocoNet {

  /// <summary>
  /// Bits 6 and 5 of the opcode encode the packet length that the reader relies on: 0x8x is 2
  /// bytes, 0xAx 4, 0xBx 6, 0xEx variable.
  /// </summary>
  enum OpCode : byte {
    OPC_IDLE = 0x85,
    OPC_GPON = 0x83,
    OPC_GPOFF = 0x82,
    OPC_BUSY = 0x81,
    OPC_LOCO_ADR = 0xBF,
    OPC_SW_ACK = 0xBD,
    OPC_SW_STATE = 0xBC,
    OPC_RQ_SL_DATA = 0xBB,
    OPC_MOVE_SLOTS = 0xBA,
    OPC_LINK_SLOTS = 0xB9,
    OPC_UNLINK_SLOTS = 0xB8,
    OPC_CONSIST_FUNC = 0xB6,
    OPC_SLOT_STAT1 = 0xB5,
    OPC_LONG_ACK = 0xB4,
    OPC_INPUT_REP = 0xB2,
    OPC_SW_REP = 0xB1,
    OPC_SW_REQ = 0xB0,
    OPC_LOCO_SND = 0xA2,
    OPC_LOCO_DIRF = 0xA1,
    OPC_LOCO_SPD = 0xA0,
    OPC_WR_SL_DATA = 0xEF,
    OPC_SL_RD_DATA = 0xE7,
    OPC_PEER_XFER = 0xE5,
    OPC_IMM_PACKET = 0xED
  }

  internal class OpCodeDictionary : Dictionary<OpCode, PacketHandler> {
    public OpCodeDictionary() : base() { }
  }

  internal class CommandStation : AbstractCommandStation {

    private SerialPort _port;

    private Thread _commThread;

    private OpCodeDictionary _opcodes = new OpCodeDictionary();

    public CommandStation(string options) {
      PacketArrived += OnPacketArrived;
      // The monitor runs on every valid packet, echoing all bus traffic as decimal bytes on the
      // console.
      PacketArrived += Monitor;
      _port = Communication.CommPort(options);
      _commThread = new Thread(CommThread);
      _commThread.IsBackground = true;
      _commThread.Start();
    }

    public override void Dispose() {
      if (_port != null) {
        // The reader thread blocks in ReadByte, so it is aborted before the port it uses is
        // closed.
        _commThread.Abort();
        _commThread.Join(1000);
        _commThread = null;
        _port.Close();
        _port.Dispose();
        _port = null;
        _opcodes.Clear();
      }
    }

    public override IThrottle GetThrottleInstance() {
      return new Throttle(this);
    }

    public override ITurnout GetTurnoutInstance() {
      return new Turnout(this);
    }

    public override IPower GetPowerInstance() {
      return new Power(this);
    }

    public override ISensor GetSensorInstance() {
      return new Sensor(this);
    }

    /// <summary>
    /// The last byte of the packet is a placeholder that gets overwritten with the checksum;
    /// callers must leave room for it.
    /// </summary>
    public override void SendPacket(byte[] packet) {
      byte checkSum = 0x00;
      for (int i = 0; i != packet.Length - 1; i++)
        checkSum ^= packet[i];
      // The checksum makes the XOR of every byte, checksum included, equal 0xFF.
      checkSum ^= 0xFF;

      packet[packet.Length - 1] = checkSum;

      _port.Write(packet, 0, packet.Length);
    }

    #region TurnoutExecuter

    protected override TurnoutQueue TurnoutQueue {
      get { 
        // The turnout queue and its worker thread are static, so every command station shares one
        // thread, started on first use; the lock lets only the first caller start it.
        lock (_turnoutQueue) {
          if (_turnoutThread == null)
            _turnoutThread = StartTurnoutThread(_turnoutQueue);
        }
        return _turnoutQueue;
      }
    }
    private static TurnoutQueue _turnoutQueue = new TurnoutQueue();
    private static Thread _turnoutThread;

    #endregion

    #region OpCodeHandling

    internal void RegisterOpcode(OpCode opcode, PacketHandler handler) {
      // Several handlers can share one opcode by being combined into a multicast delegate. The
      // reader thread looks them up, so every use of _opcodes takes its lock.
      lock (_opcodes) {
        if (!_opcodes.ContainsKey(opcode))
          _opcodes.Add(opcode, handler);
        else
          _opcodes[opcode] += handler;
      }
    }

    internal void UnregisterOpcode(OpCode opcode, PacketHandler handler) {
      lock (_opcodes) {
        if (_opcodes.ContainsKey(opcode)) {
          _opcodes[opcode] -= handler;
        }
      }
    }
  
    #endregion

    #region Communication

    private void CommThread() {
      try {
        List<byte> message = new List<byte>(32);
        bool inMessage = false;
        byte messageLength = 1;

        // A half-second timeout lets a partial packet be dropped when the line goes quiet.
        _port.ReadTimeout = 500;
        while (true) {

          // blocking read, wait an up to half a second for another character
          byte next;
          try {
            next = (byte)_port.ReadByte();
          } catch (TimeoutException) {
            // clear the state and grab the next character
            message.Clear();
            inMessage = false;
            continue;
          }

          // 1xxxxxxx is always the beginning of a new message
          if ((next & 0x80) != 0x00) {
            message.Clear();
            inMessage = true;
            switch ((next>>5) & 0x03) {
              case 0:
                messageLength = 2;
                break;
              case 1:
                messageLength = 4;
                break;
              case 2:
                messageLength = 6;
                break;
              default:
                messageLength = 0; // variable length packet
                break;
            }
          }

          // process each following byte
          if (inMessage) {

            message.Add(next);

            // grab the length from the second byte of a variable packet
            if (messageLength == 0 && message.Count == 2)
              messageLength = message[1];

            // check if we have a complete packet
            if (message.Count == messageLength) {

              // validate the checkum
              byte computedCheckSum = 0x00;
              for (int i = 0; i != message.Count - 1; i++)
                computedCheckSum ^= message[i];
              computedCheckSum ^= 0xFF;
              // pass successfuly checked packets on; a handler's exception is reported and
              // reading goes on
              try {
                if (computedCheckSum == message[message.Count - 1])
                  FirePacketArrived(message.ToArray());
                else
                  FirePacketError(message.ToArray());
              } catch (Exception e) when (!(e is ThreadAbortException)) {
                Console.Error.WriteLine(e);
              }
              // After a complete packet, data bytes are ignored until the next opcode.
              message.Clear();
              inMessage = false;
            }
          }
        }
      } catch (Exception e) when (!(e is ThreadAbortException)) {
        // An error outside the handlers, such as the port's, ends reading and is reported.
        Console.Error.WriteLine(e);
      }
      try {
        _port.Close();
        _port.Dispose();
      } catch (Exception) {
      }
    }

    private void OnPacketArrived(byte[] packet) {
      OpCode opCode = (OpCode)packet[0];
      // An opcode with no handlers, or whose handlers were all removed, is ignored. The handler is
      // read once, so that one removed meanwhile is not invoked as null.
      PacketHandler handler;
      lock (_opcodes)
        _opcodes.TryGetValue(opCode, out handler);
      if (handler == null)
        return;
      handler(packet);
    }

    private void Monitor(byte[] packet) {
      foreach (byte value in packet)
        Console.Write(value + " ");
      Console.WriteLine();
    }

    #endregion

  }

}
