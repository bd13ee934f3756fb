/*
 * Routes packets to handlers by their leading bytes through nested tables, one level per byte. Add
 * and Remove store or drop a handler at the level of the key's last byte, and the indexer walks a
 * packet down the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteTix.YaMRC.CommandStation;

namespace VelteTix.YaMRC.XpressNet
{
	class ByteDictionary : Dictionary<byte, PacketHandler>
	{
	
		private ByteDictionaryDictionary _nextDict = new ByteDictionaryDictionary();

		public void Add(byte[] message, PacketHandler handler)
		{
			if (message.Length == 1)
			{
				if (ContainsKey(message[0]))
				{
					// Handlers for the same key are combined, so each registered one runs.
					this[message[0]] += handler;
				}
				else this.Add(message[0], handler);
			}
			else
			{
				byte[] submsg = new byte[message.Length - 1];
				Array.Copy(message, 1, submsg, 0, submsg.Length);
				if (!_nextDict.ContainsKey(message[0])) _nextDict.Add(message[0], new ByteDictionary());
				_nextDict[message[0]].Add(submsg, handler);
			}
		}

		public void Remove(byte[] message, PacketHandler handler)
		{
			if (message.Length == 1)
			{
				if (ContainsKey(message[0]))
				{
					this[message[0]] -= handler;
				}
			}
			else
			{
				byte[] submsg = new byte[message.Length - 1];
				Array.Copy(message, 1, submsg, 0, submsg.Length);
				if (_nextDict.ContainsKey(message[0])) _nextDict[message[0]].Remove(submsg, handler);
			}
		}

		public new PacketHandler this[byte[] message]
		{
			get
			{
				// A handler at this level wins before any deeper one. For example, key {0x61,
				// 0x00} matches packet {0x61, 0x00, ...} through the nested table for 0x61, and
				// any later bytes are ignored.
				if (ContainsKey(message[0]))
				{
					return base[message[0]];
				}
				else
				{
					byte[] submsg = new byte[message.Length - 1];
					Array.Copy(message, 1, submsg, 0, submsg.Length);
					if (_nextDict.ContainsKey(message[0])) return _nextDict[message[0]][submsg];
				}
				return null;
			}
		}
	}

	class ByteDictionaryDictionary : Dictionary<byte, ByteDictionary>
	{
	}
}
