/*
 * Keeps a 2D transform's local position, z angle and x/y scale in step, using delta compression.
 * The writer compares each component with the value it last sent and sets a bit in a one-byte mask
 * for each component that moved past its threshold. It then sends the mask followed by only those
 * components. The reader rebuilds the full state by taking unsent components from its own last
 * known values, then files it in a buffer sorted newest first by timestamp. LateUpdate plays the
 * buffer back WaitDrawTime behind network time, lerping between the states around that time or
 * holding the newest once that time has passed it.
 */
using UnityEngine;
using NetworkLib;

[RequireComponent(typeof(MyNetworkView))]
public class MyNetworkTransform2D :  Observed
{

    public prjlost prjlost;
    private bool isExtrapolationed = false;
    /// <summary>
    /// Delta baseline shared by both directions: on the writer, the last sent values; on the
    /// reader, the newest received ones. Both start at zero, so the first send carries every
    /// component more than a threshold away from zero.
    /// </summary>
    private State oldState = new State();

    /// <summary>
    /// Change thresholds: 0.1 for position, 1 degree for angle (dfa), 0.1 for scale (dfs). Smaller
    /// changes are not sent.
    /// </summary>
    private float df =0.1f;
    private float dfa = 1f;
    private float dfs = 0.1f;
    //データ送信する情報
    
    /// <summary>
    /// 位置情報
    /// </summary>
    private class State
    {
        /// <summary>
        /// 座標
        /// </summary>
        public Vector2 pos;
        public Vector2 scale;
        public Quaternion rot;
        /// <summary>
        /// Z angle in degrees, used only as the delta baseline; rot drives playback.
        /// </summary>
        public float angle;
        internal float timestamp;

        public State(Vector2 pos, Quaternion rot, Vector2 scale, float timestamp)
        {
            this.pos = pos;
            this.rot = rot;
            this.scale = scale;
            this.timestamp = timestamp;
        }
        public State() { }
    }
    /// <summary>
    /// State
    /// </summary>
    State[] m_BufferedState;
    /// <summary>
    /// Count
    /// </summary>
    int m_BufferCount;
    /// <summary>
    /// Empties the buffer so Interpolation does nothing until new data arrives; oldState stays as
    /// the delta baseline.
    /// </summary>
    public void BufferClear()
    {
        for (int i = 0; i < m_BufferCount; i++)
        {
            m_BufferedState[i] = null;
        }
        m_BufferCount = 0;
    }
    /// <summary>
    /// Mask bits, one per component, in the order the components follow the mask.
    /// </summary>
    private static byte xSw = 0x01;
    private static byte ySw = 0x02;
    private static byte angSw = 0x04;
    private static byte sxSw = 0x08;
    private static byte sySw = 0x10;


    void Awake()
    {
        // Two slots beyond what maxWaitDraw / sendInterval needs; e.g. 0.25 / 0.1 gives 3 + 2 = 5.
        int bufferCount = Mathf.CeilToInt(MyNetworkMono.maxWaitDraw / MyNetworkSerialize.sendInterval) + 1 + 1;
        m_BufferedState = new State[bufferCount];
    }

    public override void OnSerializeMyNetworkView(MyNetworkStream stream, INetworkMessageInfo info)
    {
        // サーバに送る情報
        if (stream.isWriting)
        {
            Vector2 pos = this.transform.localPosition;
            float angle = this.transform.localRotation.eulerAngles.z;
            Vector2 scale = this.transform.localScale;

            byte sendSW = 0;
            // Compares against the last sent value rather than the previous frame, so slow drift
            // builds up until it crosses the threshold; x moving 0.03 per send goes out on every
            // fourth send (0.12 > 0.1).
            if (Mathf.Abs(oldState.pos.x - pos.x) > df)
            {
                sendSW |= xSw;
            }
            if (Mathf.Abs(oldState.pos.y - pos.y) > df)
            {
                sendSW |= ySw;
            }
            if (Mathf.Abs(oldState.angle - angle) > dfa)
            {
                sendSW |= angSw;
            }
            if (Mathf.Abs(oldState.scale.x - scale.x) > dfs)
            {
                sendSW |= sxSw;
            }
            if (Mathf.Abs(oldState.scale.y - scale.y) > dfs)
            {
                sendSW |= sySw;
            }
            // The mask goes first because the reader uses it to know which fields follow.
            stream.Serialize(ref sendSW);

            if ((sendSW & xSw) == xSw)
            {
                stream.Serialize(ref pos.x,0.00001f);
                // The baseline moves only for components that were sent, so it tracks the values
                // the reader was given.
                oldState.pos.x = pos.x;
            }

            if ((sendSW & ySw) == ySw)
            {
                stream.Serialize(ref pos.y,0.00001f);
                oldState.pos.y = pos.y;
            }

            if ((sendSW & angSw) == angSw)
            {
                stream.Serialize(ref angle, 0.00001f);
                oldState.angle = angle;
            }

            if ((sendSW & sxSw) == sxSw)
            {
                stream.Serialize(ref scale.x, 0.00001f);
                oldState.scale.x = scale.x;
            }

            if ((sendSW & sySw) == sySw)
            {
                stream.Serialize(ref scale.y, 0.00001f);
                oldState.scale.y = scale.y;
            }
        }
        else
        {//情報がきた場合の保存
            //受け取り先変数初期化
            Vector2 pos = Vector2.zero;
            float angle = 0;
            Vector2 scale =Vector2.zero;
            byte sendSW = 0;
            //情報取得
            stream.Serialize(ref sendSW);
            // An unsent component takes the receiver's last known value, which is within the
            // threshold of the writer's.
            if ((sendSW & xSw) == xSw)
            {
                stream.Serialize(ref pos.x, 0.00001f);
            }
            else
            {
                pos.x = oldState.pos.x;
            }
            if ((sendSW & ySw) == ySw)
            {
                stream.Serialize(ref pos.y, 0.00001f);
            }
            else
            {
                pos.y = oldState.pos.y;
            }

            if ((sendSW & angSw) == angSw)
            {
                stream.Serialize(ref angle, 0.00001f);
            }
            else
            {
                angle = oldState.angle;
            }

            if ((sendSW & sxSw) == sxSw)
            {
                stream.Serialize(ref scale.x, 0.00001f);
            }
            else
            {
                scale.x = oldState.scale.x;
            }

            if ((sendSW & sySw) == sySw)
            {
                stream.Serialize(ref scale.y, 0.00001f);
            }
            else
            {
                scale.y = oldState.scale.y;
            }
            //新しい状態より古いものは差分の基準にしない
            if (m_BufferCount == 0 || info.timestamp >= m_BufferedState[0].timestamp)
            {
                // A late, out-of-order message does not replace the baseline, so newer values are
                // not rolled back; it still enters the buffer below.
                oldState.pos = pos;
                oldState.angle = angle;
                oldState.scale = scale;
            }

            //情報を設定用クラスに格納
            State sendState = new State(pos, Quaternion.Euler(new Vector3(0, 0, angle)), scale, info.timestamp);
            //情報の格納場所は時刻変数を元に決める
            //どの状態より古いものは末尾に入れる
            int insertIndex = Mathf.Min(m_BufferCount, m_BufferedState.Length - 1);
            for (int i = 0; i < m_BufferCount; i++)
            {
                if (sendState.timestamp >= m_BufferedState[i].timestamp)
                {
                    insertIndex = i;
                    break;
                }
            }

            // Shifts right from the insert point; a full buffer drops its oldest entry.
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
    void LateUpdate()
    {
        // Done in LateUpdate so the synced pose is written after this frame's Update calls.
        Interpolation();
    }
    private void Interpolation()
    {
        if (m_BufferCount <= 0)
        {
            return;
        }
        float currentTime = this.network.Time;
        // Delayed playback time, so there are usually buffered states on both sides of it.
        float synTime = currentTime - this.network.WaitDrawTime;


        //初期化はOnSerialaizeでしている
        if (m_BufferedState[0].timestamp > synTime)
        {
            for (int i = 0; i < m_BufferCount; i++)
            {
                // lhs is the first state at or before synTime and rhs the next newer; e.g. 10.0,
                // 9.9, 9.8 with synTime 9.93 gives lhs 9.9, rhs 10.0, timeLerp 0.3.
                if (m_BufferedState[i].timestamp <= synTime || i == m_BufferCount - 1)
                {
                    State rhs = m_BufferedState[Mathf.Max(i - 1, 0)];
                    State lhs = m_BufferedState[i];
                    float timeDiff = rhs.timestamp - lhs.timestamp;
                    float timeLerp = 0;
                    // A zero-length interval leaves timeLerp 0; the Lerp calls clamp, so a synTime
                    // older than every state shows the oldest.
                    if (timeDiff > 0.0001)
                    {
                        timeLerp = (synTime - lhs.timestamp) / timeDiff;
                    }
                    this.transform.localPosition = Vector3.Lerp(lhs.pos, rhs.pos, timeLerp);
                    this.transform.localRotation = Quaternion.Lerp(lhs.rot, rhs.rot, timeLerp);
                    Vector2 scale = Vector2.Lerp(lhs.scale, rhs.scale, timeLerp);
                    // Only x and y scale are synced; z is kept from the local transform.
                    this.transform.localScale = new Vector3(scale.x, scale.y, this.transform.localScale.z);
                    return;
                }
            }
        }
        else
        {
            if (m_BufferCount == 0)
            {
                return;
            }
            // Past the newest state, that state is applied once and held; no velocity is synced,
            // so there is no forward prediction until a new message clears the flag.
            if (!isExtrapolationed)
            {
                isExtrapolationed = true;
                State state = m_BufferedState[0];
                Vector2 pos = state.pos;
                Vector3 scale = new Vector3(state.scale.x, state.scale.y,this.transform.localScale.z);
                this.transform.localPosition = pos;
                this.transform.localRotation = state.rot;
                this.transform.localScale = scale;
            }
        }
    }
}
