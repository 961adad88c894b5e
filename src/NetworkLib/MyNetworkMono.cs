/*
 * Gives network-aware behaviours a cached handle to their MyNetworkView and its MyNetwork, plus an
 * overridable hook that takes a stream and message info. It also holds sync timing values
 * alongside static lower and upper bounds. The view is looked up once and dropped when the object
 * is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace NetworkLib
{
    public abstract class MyMonoBehaviour : MonoBehaviour
    {
        private MyNetworkView view;
        /// <summary>
        /// 해당 객체의 Mono가 가지고 있는 MyNetworkView를 가져옵니다.
        /// </summary>
        public MyNetworkView networkView
        {
            // Looks up the component only while the cache is null, so a value assigned through the
            // setter takes precedence over the component.
            get
            {
                if (view == null)
                {
                    view = GetComponent<MyNetworkView>();
                }

                return view;
            }
            set
            {
                view = value;
            }
        }
        /// <summary>
        /// 해당 인스턴스의 Network를 가져옵니다.
        /// </summary>
        public MyNetwork network
        {
            get
            {
                if (networkView != null)
                {
                    return networkView.network;
                }

                return null;
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to receive a MyByteStream together with
        /// its message info.
        /// </summary>
        public virtual void m( MyByteStream s, INetworkMessageInfo info )
        {

        }

        /// <summary>
        /// Clearing the cache releases the destroyed object's view; overrides need to call this
        /// base to keep that.
        /// </summary>
        protected virtual void OnDestroy()
        {
            view = null;
        }
    }

    public class MyNetworkMono : MyMonoBehaviour
    {
        public static float minWaitControll = 0.01f;   // 최소 동기화 타임체크 값
        public static float minWaitDraw = 0.085f;
        public static float maxWaitControll = 0.1f;     // 최대 동기화 타임체크 값
        public static float maxWaitDraw = 0.18f;
        
        public bool autoCalcDelay = true;
        public float pingInterval = 3;
        public float waitControllTime = 0.03f;           // 현제 동기화 타임체크 값
        public float waitDrawTime = 0.075f;              // 현제 동기화 Draw 타임체크 값

        /// <summary>
        /// Returns IEnumerable, so nothing runs until it is enumerated; the first step yields 0,
        /// and view.Clean runs only when enumeration moves past that step.
        /// </summary>
        public System.Collections.IEnumerable ViewClean(MyNetworkView view)
        {
            yield return 0;
            view.Clean();
        }
    }
}
