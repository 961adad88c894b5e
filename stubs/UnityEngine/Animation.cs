// Stand-in for Unity's legacy Animation: it keeps which clip plays and since when,
// and moves nothing. A clip is named in the prefab ({"type": "Animation", "clips": [...]})
// and lasts "length" seconds.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
	}

	public class AnimationState
	{
		internal float start;

		public string name { get; internal set; }
		public float length { get; internal set; }
		public WrapMode wrapMode;

		public float time
		{
			get { return Time.time - start; }
			set { start = Time.time - value; }
		}
	}

	public class Animation : Behaviour
	{
		public string[] clips = new string[0];
		public float length = 1f;
		public WrapMode wrapMode;
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		AnimationState current;

		public AnimationState this[string name]
		{
			get
			{
				if (states.Count == 0)
				{
					foreach (string clip in clips)
					{
						states[clip] = new AnimationState { name = clip, length = length };
					}
				}
				AnimationState state;
				return states.TryGetValue(name, out state) ? state : null;
			}
		}

		// the clip plays on from its time (Unity fades it in over fadeLength seconds)
		public void CrossFade(string animation, float fadeLength)
		{
			AnimationState state = this[animation];
			if (state != null)
			{
				current = state;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (current == null)
				{
					return false;
				}
				WrapMode mode = current.wrapMode == WrapMode.Default ? wrapMode : current.wrapMode;
				return mode == WrapMode.Loop || current.time < current.length;
			}
		}
	}
}
