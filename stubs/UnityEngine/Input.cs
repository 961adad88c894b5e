// Stand-in for Unity's Input. It is fed by the host, not by a device:
// before an Engine.Step() the host sets Input.mousePosition (screen pixels,
// origin at the bottom left) and calls Input.SetKey(key, held) for the keys
// and mouse buttons (KeyCode.Mouse0..Mouse2) that go down or up. A key that
// goes down (or up) counts as GetKeyDown (GetKeyUp) for the whole next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
		static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();

		public static Vector3 mousePosition { get; set; }

		// the host's entry (not Unity's API): the key is held from the next frame on, or let go
		public static void SetKey(KeyCode key, bool isHeld)
		{
			if (isHeld ? !held.Add(key) : !held.Remove(key))
			{
				return;
			}
			(isHeld ? downFrame : upFrame)[key] = Time.frameCount + 1;
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return InFrame(upFrame, key);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return InFrame(downFrame, KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return InFrame(upFrame, KeyCode.Mouse0 + button);
		}

		static bool InFrame(Dictionary<KeyCode, int> frames, KeyCode key)
		{
			int frame;
			return frames.TryGetValue(key, out frame) && frame == Time.frameCount;
		}
	}

	public enum KeyCode
	{
		Escape = 27,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
	}
}
