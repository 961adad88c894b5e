/*
 * Gives serialize code one call per value: each Serialize hands its ref value to the wrapped
 * MyByteStream, and isWriting reports that stream's mode, so the same method body can serve
 * reading and writing.
 */
using UnityEngine;

namespace NetworkLib
{
	/// <summary>
	/// Stream of Observed.OnSerializeMyNetworkView over a MyByteStream.
	/// </summary>
	public class MyNetworkStream
	{
		public MyByteStream stream { get; protected set; }

		public bool isWriting { get { return stream.isWriting; } }

		public MyNetworkStream()
		{
			stream = new MyByteStream();
		}

		public MyNetworkStream(MyByteStream stream)
		{
			this.stream = stream;
		}

		public virtual void Serialize(ref bool value)
		{
			stream.Serialize(ref value);
		}

		public virtual void Serialize(ref char value)
		{
			stream.Serialize(ref value);
		}

		public virtual void Serialize(ref short value)
		{
			stream.Serialize(ref value);
		}

		public virtual void Serialize(ref int value)
		{
			stream.Serialize(ref value);
		}

		/// <summary>
		/// Not virtual, so unlike the other types a subclass cannot change how single bytes pass.
		/// </summary>
		public void Serialize(ref byte value)
		{
			stream.Serialize(ref value);
		}

		public virtual void Serialize(ref float value, float MaxDelta = 0.00001f)
		{
			stream.Serialize(ref value);
		}

		public virtual void Serialize(ref Vector3 value, float MaxDelta = 0.00001f)
		{
			stream.Serialize(ref value);
		}

		public virtual void Serialize(ref Quaternion value, float MaxDelta = 0.00001f)
		{
			stream.Serialize(ref value);
		}

		public virtual void Serialize(ref Vector2 value, float MaxDelta = 0.00001f)
		{
			stream.Serialize(ref value);
		}
	}
}
