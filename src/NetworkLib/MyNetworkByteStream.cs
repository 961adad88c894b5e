/*
 * Delta-compresses synchronized values against the previous round's values, which are kept in a
 * list shared with the caller. Every Serialize call advances a 1-based slot index. When writing, a
 * value equal to the one stored in its slot is left out of the main stream, and only its slot
 * index goes to the side stream costream. When reading, each slot either takes its stored value,
 * if the slot matches the next skipped index, or is read from the main stream. Both sides store
 * every value back into the list, so writer and reader only agree while their lists hold the same
 * contents and the calls come in the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace NetworkLib
{
	internal class MyNetworkByteStream : MyNetworkStream
	{

		/// <summary>
		/// Set on reading when a slot must come from the list but the list is too short or holds
		/// another type; the setter logs the index and that slot's type name only when the flag
		/// changes.
		/// </summary>
		bool dataMiss;
		public bool isDataMiss {
			get
			{
				return dataMiss;
			}
			private set
			{
				if (dataMiss != value)
				{
					string typeName = index - 1 < data.Count ? data[index - 1].GetType().Name : string.Empty;
					Debug.Log(string.Empty + index + typeName);
				}
				dataMiss = value;
			}
		}

		public MyByteStream costream;
		List<object> data;
		int index;
		int nextRead;
		int comCount;
		/// <summary>
		/// Counts costream entries from 1 and marks the first entry written as a short; -1 means
		/// every entry is a byte. It travels with the streams so the reader switches width at the
		/// same entry.
		/// </summary>
		public short comShortStartIndex = -1;

		/// <summary>
		/// On writing, this is the number of values put in the main stream, because each skipped
		/// value adds one to comCount; five calls that all match give 0.
		/// </summary>
		public int ObjectLength
		{
			get
			{
				return index - comCount;
			}
		}

		public MyNetworkByteStream(List<object> lastData)
		{
			stream = new MyByteStream();
			costream = new MyByteStream();
			data = lastData;
		}

		internal MyNetworkByteStream(byte[] incomingData, byte[] compressData, List<object>
			lastData, short shortStartIndex, MyNetwork network)
		{
			stream = new MyByteStream(incomingData, network);
			costream = new MyByteStream(compressData, network);
			data = lastData;
			comShortStartIndex = shortStartIndex;
			// Loads the first skipped index into nextRead before any Serialize call compares
			// against it.
			compress();
		}

		/// <summary>
		/// On writing, records the current index: byte while index &lt;= 255, short after that. The
		/// index only grows, so once it is written as a short every later entry is too. For
		/// example, if index 300 is the 4th entry, comShortStartIndex becomes 4 and the reader
		/// reads entries 1 to 3 as bytes and the rest as shorts.
		/// </summary>
		void compress()
		{
			comCount++;
			if (isWriting)
			{
				if (index <= byte.MaxValue)
				{
					byte nowCount = (byte)index;
					costream.Serialize(ref nowCount);
				}
				else
				{
					if (comShortStartIndex < 0)
					{
						comShortStartIndex = (short)comCount;
					}
					short nowCount = (short)index;
					costream.Serialize(ref nowCount);
				}
			}
			else
			{
				if (comShortStartIndex < 0 || comCount < comShortStartIndex)
				{
					byte nowCount = 0;
					costream.Serialize(ref nowCount);
					nextRead = nowCount;
				}
				else
				{
					short nowCount = 0;
					costream.Serialize(ref nowCount);
					nextRead = nowCount;
				}
			}
		}

		/// <summary>
		/// Slot index - 1 holds the value for the current call; the list is appended to when it is
		/// shorter.
		/// </summary>
		void refData(object value)
		{
			if (data.Count <= index - 1)
			{
				data.Add(value);
			}
			else
			{
				data[index - 1] = value;
			}
		}

		public override void Serialize(ref bool value)
		{
			index++;
			if (stream.isWriting)
			{
				if (data.Count <= index - 1)
				{
					stream.Serialize(ref value);
				}
				else
				{
					// A slot with a stored value of another type is treated as changed and written
					// in full.
					object last = data[index - 1];
					if (last is bool && (bool)last == value)
					{
						compress();
					}
					else
					{
						stream.Serialize(ref value);
					}
				}
			}
			else
			{
				// nextRead names the next slot the writer skipped, so only that slot takes its
				// stored value and advances to the next skipped index.
				if (nextRead == index)
				{
					if (data.Count <= index - 1)
					{
						//dorp all because some data is unknown
						isDataMiss = true;
						return;
					}
					if (!(data[index - 1] is bool))
					{
						//dorp all because some data is unknown
						isDataMiss = true;
						return;
					}
					value = (bool)data[index - 1];
					compress();
				}
				else
				{
					stream.Serialize(ref value);
				}
			}
			refData(value);
		}

		public override void Serialize(ref char value)
		{
			index++;
			if (stream.isWriting)
			{
				if (data.Count <= index - 1)
				{
					stream.Serialize(ref value);
				}
				else
				{
					object last = data[index - 1];
					if (last is char && (char)last == value)
					{
						compress();
					}
					else
					{
						stream.Serialize(ref value);
					}
				}
			}
			else
			{
				if (nextRead == index)
				{
					if (data.Count <= index - 1)
					{
						isDataMiss = true;
						return;
					}
					if (!(data[index - 1] is char))
					{
						//dorp all because some data is unknown
						isDataMiss = true;
						return;
					}
					value = (char)data[index - 1];
					compress();
				}
				else
				{
					stream.Serialize(ref value);
				}
			}
			refData(value);
		}

		public override void Serialize(ref short value)
		{
			index++;
			if (stream.isWriting)
			{
				if (data.Count <= index - 1)
				{
					stream.Serialize(ref value);
				}
				else
				{
					object last = data[index - 1];
					if (last is short && (short)last == value)
					{
						compress();
					}
					else
					{
						stream.Serialize(ref value);
					}
				}
			}
			else
			{
				if (nextRead == index)
				{
					if (data.Count <= index - 1)
					{
						isDataMiss = true;
						return;
					}
					if (!(data[index - 1] is short))
					{
						//dorp all because some data is unknown
						isDataMiss = true;
						return;
					}
					value = (short)data[index - 1];
					compress();
				}
				else
				{
					stream.Serialize(ref value);
				}
			}
			refData(value);
		}

		public override void Serialize(ref int value)
		{
			index++;
			if (stream.isWriting)
			{
				if (data.Count <= index - 1)
				{
					stream.Serialize(ref value);
				}
				else
				{
					object last = data[index - 1];
					if (last is int && (int)last == value)
					{
						compress();
					}
					else
					{
						stream.Serialize(ref value);
					}
				}
			}
			else
			{
				if (nextRead == index)
				{
					if (data.Count <= index - 1)
					{
						//dorp all because some data is unknown
						isDataMiss = true;
						return;
					}
					if (!(data[index - 1] is int))
					{
						//dorp all because some data is unknown
						isDataMiss = true;
						return;
					}
					value = (int)data[index - 1];
					compress();
				}
				else
				{
					stream.Serialize(ref value);
				}
			}
			refData(value);
		}

		public override void Serialize(ref float value, float MaxDelta = 0.00001f)
		{
			index++;
			if (stream.isWriting)
			{
				if (data.Count <= index - 1)
				{
					stream.Serialize(ref value);
				}
				else
				{
					object last = data[index - 1];
					// Values closer than MaxDelta count as equal. Returning before refData keeps
					// the stored value at what was last sent: with 1.0 stored and 1.000005 passed
					// in, 1.0 stays, so small changes cannot build up unsent.
					if (last is float && Mathf.Abs((float)last - value) < MaxDelta)
					{
						compress();
						//keep the last sent value, as the reader does
						return;
					}
					else
					{
						stream.Serialize(ref value);
					}
				}
			}
			else
			{
				if (nextRead == index)
				{
					if (data.Count <= index - 1)
					{
						isDataMiss = true;
						return;
					}
					if (!(data[index - 1] is float))
					{
						//dorp all because some data is unknown
						isDataMiss = true;
						return;
					}
					value = (float)data[index - 1];
					compress();
				}
				else
				{
					stream.Serialize(ref value);
				}
			}
			refData(value);
		}

		public override void Serialize(ref Vector3 value, float MaxDelta = 0.00001F)
		{
			// Each component uses its own slot, so a Vector3 takes three indices and can skip some
			// axes while sending others.
			Serialize(ref value.x, MaxDelta);
			Serialize(ref value.y, MaxDelta);
			Serialize(ref value.z, MaxDelta);
		}

		public override void Serialize(ref Quaternion value, float MaxDelta = 0.00001F)
		{
			Serialize(ref value.x, MaxDelta);
			Serialize(ref value.y, MaxDelta);
			Serialize(ref value.z, MaxDelta);
			Serialize(ref value.w, MaxDelta);
		}

		public override void Serialize(ref Vector2 value, float MaxDelta = 0.00001F)
		{
			Serialize(ref value.x, MaxDelta);
			Serialize(ref value.y, MaxDelta);
		}
	}

	/// <summary>
	/// Read-only details of a hosted game, such as name, address, port and player counts, that
	/// concrete types supply.
	/// </summary>
	public abstract class MyHostData
	{
		public abstract string gameType
		{
			get;
		}
		public abstract string roomName
		{
			get;
		}
		public abstract string comment
		{
			get;
		}
		public abstract string[] ip
		{
			get;
		}
		public abstract int port
		{
			get;
		}
		public abstract bool useNat
		{
			get;
		}
		public abstract int playerNum
		{
			get;
		}
		public abstract int playerLimit
		{
			get;
		}
		public abstract string GUID
		{
			get;
		}
	}
}
