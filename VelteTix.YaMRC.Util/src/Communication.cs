/*
 * Opens a serial port from a settings string split on ':' or ',', taking a default for each absent
 * or empty field.
 */
using System;
using System.IO.Ports;

namespace VelteTix.YaMRC.Util {
  public class Communication {
    public static readonly string[] DefaultSerialPortOptions = new string[] { "COM1", "19200", "None", "8", "One", "RequestToSend" };

    public static SerialPort CommPort(string settings) {
      string[] sbits = new string[DefaultSerialPortOptions.Length];
      string[] bits = string.IsNullOrEmpty(settings) ? new string[0] : settings.Split(new char[] { ':', ',' });
      for (int i = 0; i != DefaultSerialPortOptions.Length; i++)
        sbits[i] = bits.Length > i && !string.IsNullOrEmpty(bits[i]) ? bits[i] : DefaultSerialPortOptions[i];

      // Enum names match case-insensitively, and a bad number or name throws.
      SerialPort myport = new SerialPort(sbits[0], int.Parse(sbits[1]), (Parity)Enum.Parse(typeof(Parity), sbits[2], true), int.Parse(sbits[3]), (StopBits)Enum.Parse(typeof(StopBits), sbits[4], true));
      myport.Handshake = (Handshake)Enum.Parse(typeof(Handshake), sbits[5], true);
      // 2 << 16 is 131072 bytes.
      myport.ReadBufferSize = 2 << 16;
      // The caller gets the port already open and must close it.
      myport.Open();
      return myport;
    }
  }
}
