/*
 * Keeps a 2D rigidbody in step across a MyNetworkView. The sending side writes local position,
 * velocity and, if isSyncRotation is set, the z angle on each serialization. The receiving side
 * stores each state in a buffer ordered newest first by timestamp. FixedUpdate replays that buffer
 * at a time delayed by the network's WaitDrawTime: it lerps velocity and rotation between the two
 * states around that time, and steers position toward the synced path in fractional steps. When
 * the delayed time passes the newest state, the body snaps once to a position extrapolated from
 * that state and physics takes over until the next state arrives.
 */
using UnityEngine;
using NetworkLib;
using System;

[RequireComponent(typeof(MyNetworkView))]
public class MyNetworkRigidbody2D : Observed
{
    public float m_ExtrapolationLimit = 1f;
    
    /// <summary>
    /// Received states, newest first: index 0 has the largest timestamp, and only the first
    /// m_BufferCount entries are valid.
    /// </summary>
    private State[] m_BufferedState;
    /// <summary>
    /// Count
    /// </summary>
    private int m_BufferCount;

    /// <summary>
    /// Distance between the body and the synced position above which FixedUpdate begins correcting
    /// position.
    /// </summary>
    public float m_PredictionThreshold = 0.25f;
    /// <summary>
    /// 角度修正する場合はこの値
    /// </summary>
    public float m_AngPredictionThreshold = 0.5f;
    public bool istest;
    public float test;

    public bool isSyncRotation = true;
    //情報送信確認用のイベントデリゲート
    public delegate void OnEvent();
    /// <summary>
    /// Raised just before each outgoing state is written.
    /// </summary>
    public event OnEvent SendCheck;

    private double oldSynTime;

    /// <summary>
    /// Offset added to localPosition on every FixedUpdate while isFix is true; it is recomputed
    /// only when the delayed time passes a new buffered state.
    /// </summary>
    private Vector3 posFix = Vector3.zero;
    private bool isFix = false;
    /// <summary>
    /// Last measured distance between the body and the synced position, kept readable but out of
    /// the inspector.
    /// </summary>
    [NonSerialized]
    public float posGap;

    /// <summary>
    /// Set after the one-time snap once the delayed time is past the newest state; every received
    /// state clears it so a later overrun snaps again.
    /// </summary>
    private bool isExtrapolationed = false;

    /// <summary>
    /// Fraction of the measured gap applied per FixedUpdate; with 0.1 and a gap of 1 unit, the body
    /// moves 0.1 each step until the gap is remeasured.
    /// </summary>
    public float fixPer = 0.1f;

    /// <summary>
    /// 送信情報格納用クラス
    /// </summary>
    [SerializeField]
    private class State{
        /// <summary>
        /// 座標
        /// </summary>
        public Vector2 pos;
        /// <summary>
        /// 速度
        /// </summary>
        public Vector2 velocity;
        public Quaternion rot;
        public float timestamp;
        public State(Vector2 postion, Vector2 velocity, Quaternion rotation, float timestamp)
        {
            this.pos = postion;
            this.velocity = velocity;
            this.rot = rotation;
            this.timestamp = timestamp;
        }
        public State(){}
    }
    void Awake(){
        //送信変数の初期化
        int bufferCount = Mathf.CeilToInt(MyNetworkMono.maxWaitDraw / MyNetworkSerialize.sendInterval) + 1 + 1;
        m_BufferedState = new State[bufferCount];
    }

    public override void OnSerializeMyNetworkView(MyNetworkStream stream, INetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            if (this.SendCheck != null)
            {
                SendCheck();
            }
            //送信情報変数の初期化
            Vector2 pos = this.transform.localPosition;
            Vector2 velocity = this.rigidbody.velocity;

            //情報の追加直列化をして送信
            stream.Serialize(ref pos, 0.00001f);
            stream.Serialize(ref velocity, 0.00001f);

            if (isSyncRotation)
            {
                 
                // Only the z Euler angle is sent, because a 2D body turns about z alone.
                float z = this.transform.localRotation.eulerAngles.z;
                stream.Serialize(ref z, 0.00001f);
            }
        }
        else
        {//情報がきた場合の保存

            //受け取り先変数初期化
            Vector2 pos = Vector2.zero;
            Vector2 velocity = Vector2.zero; 
            float z = 0;

            //情報取得
            stream.Serialize(ref pos, 0.00001f);
            stream.Serialize(ref velocity, 0.00001f);
            if (isSyncRotation)
            {
                stream.Serialize(ref z, 0.00001f);
            }
            
            //情報を設定用クラスに格納
            State sendState = new State(
                pos, 
                velocity,
                Quaternion.Euler(new Vector3(0,0,z)),
                info.timestamp);
            //情報の格納場所は時刻変数を元に決める
            //どの状態より古いものは末尾に入れる
            int insertIndex = Mathf.Min(m_BufferCount, m_BufferedState.Length - 1);
            // Finds the first stored state not newer than the incoming one; e.g. stored 5, 4, 2
            // and incoming 3 stops at index 2, giving 5, 4, 3, 2.
            for (int i = 0; i < m_BufferCount; i++)
            {
                if (sendState.timestamp >= m_BufferedState[i].timestamp)
                {
                    insertIndex = i;
                    break;
                }
            }

            // Shifts entries right from the insert point; the last slot's entry drops off, so a
            // full buffer loses its oldest state.
            for (int i = m_BufferedState.Length - 1; i > insertIndex; i--)
            {
                m_BufferedState[i] = m_BufferedState[i - 1];
            }
            m_BufferedState[insertIndex] = sendState;
            //Bufferが追加していくときに、Count以下でしか参照しないので、実質有効なのは
            //Count以下の値で検索する
            m_BufferCount = Mathf.Min(m_BufferCount + 1, m_BufferedState.Length);
            isExtrapolationed = false;
        }
    }

    private void FixedUpdate(){
        //情報が入っていない場合は何もしない
        if (m_BufferCount <= 0)
        {
            return;
        }
        float currentTime = this.network.Time;
        // Playback runs WaitDrawTime behind network time so states usually exist on both sides of
        // synTime.
        float synTime = currentTime - this.network.WaitDrawTime;
        // Newest state still ahead of synTime: interpolate. Otherwise extrapolate from the newest.
        if (m_BufferedState[0].timestamp > synTime)
        {
            for (int i = 0; i < m_BufferCount; i++)
            {
                // lhs is the first state at or before synTime and rhs the next newer one; if none
                // is old enough, the oldest is used. E.g. 10, 9.9, 9.8 with synTime 9.85 gives lhs
                // 9.8, rhs 9.9, timeLerp 0.5.
                if (m_BufferedState[i].timestamp <= synTime || i == m_BufferCount - 1)
                {
                    State rhs = m_BufferedState[Mathf.Max(i - 1, 0)];
                    State lhs = m_BufferedState[i];
                    float timeDiff = rhs.timestamp - lhs.timestamp;
                    float timeLerp = 0;
                    // A zero-length interval keeps timeLerp at 0 instead of dividing by zero. Lerp
                    // and Slerp clamp, so a negative timeLerp shows lhs unchanged.
                    if (timeDiff > 0.0001)
                    {
                        timeLerp = (synTime - lhs.timestamp) / timeDiff;
                    }
                    rigidbody.velocity = Vector3.Lerp(lhs.velocity, rhs.velocity, timeLerp);
                    if(isFix){
                        // Applies the correction from the last measurement step by step instead of
                        // teleporting.
                        transform.localPosition = transform.localPosition + posFix;
                    }
                    // Gap is remeasured only when lhs lies between the previous and current
                    // synTime, that is, once per newly passed state.
                    if (oldSynTime < lhs.timestamp && lhs.timestamp < synTime)
                    {
                        Vector3 pos =Vector3.Lerp(lhs.pos, rhs.pos, timeLerp);
                        posGap = Vector3.Distance(transform.localPosition, pos);
                        if (posGap > m_PredictionThreshold)
                        {
                            posFix = fixPer * (pos - transform.localPosition);
                            isFix = true;
                        }
                        else
                        {
                            posFix = Vector3.zero;
                            isFix = false;
                        }
                    }
                    if (isSyncRotation)
                    {
                        Quaternion rotation = Quaternion.Slerp(lhs.rot, rhs.rot, timeLerp);
                        this.transform.localRotation = rotation;
                    }
                    oldSynTime = synTime;
                    return;
                }
            }
        }
        else
        {
            State state = m_BufferedState[0];
            float extrapolationLength = synTime - state.timestamp;
            if (!isExtrapolationed)
            {
                isExtrapolationed = true;
                // E.g. pos (0,0), velocity (2,0), 0.5 s late gives (1,0).
                transform.localPosition = state.pos + state.velocity * extrapolationLength;
                this.rigidbody.velocity = state.velocity;
                if (isSyncRotation)
                {
                    transform.localRotation = state.rot;
                }
            }
            else
            {
                // After the snap physics moves the body freely; near-zero velocities are zeroed so
                // it comes to rest.
                if (rigidbody.velocity.sqrMagnitude < 0.00001)
                {
                    rigidbody.velocity = Vector3.zero;
                }

                if (rigidbody.angularVelocity.sqrMagnitude < 0.00001)
                {
                    rigidbody.angularVelocity = Vector3.zero;
                }
            }
            // Measured against the last received position, not the extrapolated one.
            posGap = Vector3.Distance(transform.localPosition, state.pos);
        }
    }
}
