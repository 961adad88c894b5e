using UnityEngine;

using NetworkLib;

//////////////////////////////////////////////////
/// GameScript
//////////////////////////////////////////////////
[AddComponentMenu("Miscellaneous/My Network Transform")]
[RequireComponent (typeof (MyNetworkView))]
public class MyNetworkTransform : Observed {

	private State[] m_BufferedState;


    internal struct State
	{
        public double timestamp;
        public Vector3 pos;
        public Quaternion rot;

        public State (Vector3 pos, Quaternion rot, double timestamp)
		{
            this.pos = pos;
            this.rot = rot;
            this.timestamp = timestamp;
        }
    }

    private int m_BufferCount = 0;



	void Awake(){
		// Same sizing as MyNetworkRigidbody: slots for maxWaitDraw at sendInterval, plus two.
		int size  = Mathf.CeilToInt(MyNetworkMono.maxWaitDraw/MyNetworkSerialize.sendInterval)+1 + 1;
		m_BufferedState = new State[size];
	}


    public override void OnSerializeMyNetworkView (MyNetworkStream stream, INetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            Vector3 pos = transform.localPosition;
            Quaternion rot = transform.localRotation;

            stream.Serialize(ref pos, 0.00001f);
            stream.Serialize(ref rot, 0.00001f );

        }
        else
        {

            Vector3 pos = Vector3.zero;
			Quaternion rot = Quaternion.identity;

            stream.Serialize(ref pos, 0.00001f);
            stream.Serialize(ref rot , 0.00001f);

            State state = new State(pos, rot, info.timestamp);

            // A state older than every buffered one goes last.
            int insertIndex = Mathf.Min(m_BufferCount, m_BufferedState.Length - 1);
            for (int i = 0; i < m_BufferCount; ++i)
            {
                if (state.timestamp >= m_BufferedState[i].timestamp)
                {
                    insertIndex = i;
                    break;
                }
            }

            // A full buffer loses its oldest state off the end; State is a struct, so each slot
            // holds its own copy.
            for (int i = m_BufferedState.Length - 1; i > insertIndex; --i)
            {
                m_BufferedState[i] = m_BufferedState[i - 1];
            }
            m_BufferedState[insertIndex] = state;

            // Update used slot count, however never exceed the buffer size
            // Slots aren't actually freed so this just makes sure the buffer is
            // filled up and that uninitalized slots aren't used.
            m_BufferCount = Mathf.Min(m_BufferCount + 1, m_BufferedState.Length);
        }
    }

    void FixedUpdate ()
    {
		Interpolation();
    }
	
	/// <summary>
	/// Also run before rendering so the drawn pose matches the current playback time, not just the
	/// last physics step.
	/// </summary>
	void LateUpdate ()
	{
		Interpolation();
	}

	void Interpolation ()
    {
        if (m_BufferCount <= 0)
            return;
		double currentTime = network.Time;
        double interpolationTime = currentTime - network.WaitDrawTime;

        // Use interpolation.
        if (m_BufferedState[0].timestamp > interpolationTime)
        {
			for (int i = 0; i < m_BufferCount; ++i)
			{
				// Find the state which matches the interpolation time (time+0.1) or use last state.
				if (m_BufferedState[i].timestamp <= interpolationTime || i == m_BufferCount - 1)
				{
					// The state one slot newer (<100ms) than the best playback state.
					State rhs = m_BufferedState[Mathf.Max(i - 1, 0)];

					// The best playback state (closest to 100 ms old). 
					State lhs = m_BufferedState[i];

					// Use the time between the two slots to determine if interpolation is necessary
					double length = rhs.timestamp - lhs.timestamp;
					float t = 0.0F;

					// As the time difference gets closer to 100 ms t gets closer to 1 in 
					// which case rhs is used */
					if (length > 0.0001){
						// Near-equal timestamps would divide by almost zero, so t then stays 0.
						t = (float)((interpolationTime - lhs.timestamp) / length);
					}

					// if t=0 => lhs is used directly
					transform.localPosition = Vector3.Lerp(lhs.pos, rhs.pos, t);
					transform.localRotation = Quaternion.Slerp(lhs.rot , rhs.rot , t);
					return;
				}
			}
		}else{
			State latest = m_BufferedState[0];

			// Past the newest state there is no extrapolation: the object holds the latest
			// received pose.
			transform.localPosition = latest.pos;
			transform.localRotation = latest.rot;


		}

        
    }
}
