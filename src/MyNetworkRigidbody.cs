using UnityEngine;

using NetworkLib;

//////////////////////////////////////////////////
/// GameScript
//////////////////////////////////////////////////
[RequireComponent (typeof (MyNetworkView))]
[AddComponentMenu("Miscellaneous/My Network Rigidbody")]
public class MyNetworkRigidbody : Observed {

	/// <summary>
	/// Received states, newest first; only the first m_BufferCount slots hold data.
	/// </summary>
	private State[] m_BufferedState;


    private int m_BufferCount = 0;

	private double oldSynTime;

	[System.NonSerialized]
	public float posGap;
	[System.NonSerialized]
	public float rotGap;




	private bool isFix = false;

	public double m_ExtrapolationLimit = 0.5;
	public float m_PredictionThreshold = 0.25f;
	public float m_AngPredictionThreshold = 0.5f;
	public float fixPer = 0.1f;

	private Vector3 posFix = Vector3.zero;
	// This script does 3 things.		
	// - Creates a buffer of network states.
	// - Lerps between them.
	// - Extrapolates (predicts) using velocity and angular velocity when the interpolation buffer has run out.
	// Voodoo constants - controls how much the position and rotation values
	// need to be off before a correction is triggered.
    class State 
	{
        public double timestamp;
        public Vector3 pos;
        public Vector3 velocity;
        public Quaternion rot;
        public Vector3 angularVelocity;

        public State (Vector3 pos, Vector3 velocity, Quaternion rot, Vector3 angularVelocity, double timestamp)
		{
            this.timestamp = timestamp;
            this.pos = pos;
            this.velocity = velocity;
            this.rot = rot;
            this.angularVelocity = angularVelocity;
        }

        public State()
		{
        }
    }
	private bool isExtrapolationed = false;

	void Awake(){
		// Enough slots to cover maxWaitDraw at one state per sendInterval, plus two; for example
		// 0.1 s at 0.05 s gives 2 + 1 + 1 = 4.
		int size  = Mathf.CeilToInt(MyNetworkMono.maxWaitDraw/MyNetworkSerialize.sendInterval)+1 + 1;
		m_BufferedState = new State[size];
	}


    public override void OnSerializeMyNetworkView (MyNetworkStream stream, INetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            Vector3 pos = transform.localPosition;
            Quaternion rot = transform.localRotation;
            Vector3 velocity =rigidbody.velocity;
            Vector3 angularVelocity = rigidbody.angularVelocity;

            stream.Serialize(ref pos, 0.00001f);
            stream.Serialize(ref velocity, 0.00001f);
            stream.Serialize(ref rot, 0.00001f);
            stream.Serialize(ref angularVelocity, 0.00001f);
        }
        else
        {

			Vector3 pos = Vector3.zero;
			Vector3 velocity = Vector3.zero;
			Quaternion rot = Quaternion.identity;
			Vector3 angularVelocity = Vector3.zero;

            stream.Serialize(ref pos, 0.00001f);
			stream.Serialize(ref velocity, 0.00001f);
            stream.Serialize(ref rot , 0.00001f);
            stream.Serialize(ref angularVelocity,0.00001f);


            State state = new State(pos, velocity, rot, angularVelocity, info.timestamp);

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

            // A full buffer loses its oldest state off the end; a state older than everything in a
            // full buffer replaces the last slot.
            for (int i = m_BufferedState.Length - 1; i > insertIndex; --i)
            {
                m_BufferedState[i] = m_BufferedState[i - 1];
            }
            m_BufferedState[insertIndex] = state;

            m_BufferCount = Mathf.Min(m_BufferCount + 1, m_BufferedState.Length);

        }
    }

    void FixedUpdate ()
    {
        if (m_BufferCount <= 0)
            return;
        // Playback runs WaitDrawTime behind network time so that a state newer than the playback
        // time is usually buffered.
        double interpolationTime = network.Time - network.WaitDrawTime;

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
                    // If every buffered state is newer than the playback time, lhs is the oldest
                    // and t comes out negative; Lerp clamps it to 0.
                    float t = 0.0F;

                    // As the time difference gets closer to 100 ms t gets closer to 1 in 
                    // which case rhs is used */
                    // Twist RadomBattle AK-74 Zoomの辺りで発生するよ
                    if (length > 0.0001){
                        // Two states with near-equal timestamps would divide by almost zero, so t
                        // then stays 0 and lhs is used.
                        t = (float)((interpolationTime - lhs.timestamp) / length);
					}

					// if t=0 => lhs is used directly
                    rigidbody.velocity = Vector3.Lerp(lhs.velocity, rhs.velocity, t);
                    rigidbody.angularVelocity = Vector3.Lerp(lhs.angularVelocity, rhs.angularVelocity, t);


					// posFix is added every physics step until the next new state re-evaluates it;
					// with fixPer 0.1 a 1 m gap moves 0.1 m per step.
					if(isFix){
						transform.localPosition +=  posFix;
					}



					// Correct only once per new lhs: position is steered by velocity and posFix,
					// while rotation snaps to the interpolated value.
					if (oldSynTime < lhs.timestamp && lhs.timestamp < interpolationTime){
						Vector3 pos = Vector3.Lerp(lhs.pos, rhs.pos, t);
						Quaternion rot = Quaternion.Slerp(lhs.rot, rhs.rot, t);
						

						posGap = Vector3.Distance(transform.localPosition, pos);
						if(posGap > m_PredictionThreshold)
						{
							// fix a part.
							posFix = fixPer * (pos - transform.localPosition);
							isFix = true;
						}else{
							posFix = Vector3.zero;
							isFix = false;
						}

						rotGap = Quaternion.Angle(transform.localRotation, rot);
						transform.localRotation = rot;

					}
					// Remembered so a state behind this playback time is not used for correction
					// again.
					oldSynTime = interpolationTime;



					
					// Re-arms the single extrapolation step for the next time the buffer runs out.
					isExtrapolationed	= false;
					
					return;
				}
			}
		}else{
			// Use extrapolation
			State latest = m_BufferedState[0];

			float extrapolationLength = (float)(interpolationTime - latest.timestamp);
			// Don't extrapolation for more than m_ExtrapolationLimit

			if (extrapolationLength < m_ExtrapolationLimit)
			{
				// Don't extrapolation more than once.
				if(!isExtrapolationed){
					isExtrapolationed	= true;

					// Angle in degrees is seconds times rad/s times Rad2Deg; 0.2 s at 2 rad/s is
					// about 22.9 degrees.
					float axisLength  = extrapolationLength * latest.angularVelocity.magnitude * Mathf.Rad2Deg;

					Quaternion angularRotation = Quaternion.AngleAxis(axisLength, latest.angularVelocity);

					// Snap once to the predicted pose, then physics carries it on with the latest
					// velocities.
					transform.localPosition    = latest.pos + latest.velocity * extrapolationLength;
					transform.localRotation    = angularRotation * latest.rot;
					rigidbody.velocity        = latest.velocity;
					rigidbody.angularVelocity = latest.angularVelocity;
				}else{
					// Stop tiny residual motion once the object has come to rest
					if (rigidbody.velocity.sqrMagnitude < 0.00001f)
						rigidbody.velocity = Vector3.zero;
					
					if (rigidbody.angularVelocity.sqrMagnitude < 0.00001f)
						rigidbody.angularVelocity = Vector3.zero;
				}

				posGap = Vector3.Distance(transform.localPosition, latest.pos);
				rotGap = Quaternion.Angle(transform.localRotation, latest.rot);



			}else
			{
				// Server is gone! halp!
			}
		}



	}
}
