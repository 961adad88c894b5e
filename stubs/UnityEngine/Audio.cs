// Stand-in for Unity's audio: an AudioSource keeps its settings and plays nothing.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		/// <summary>
		/// Unity clamps volume to 0..1, but this field keeps any value.
		/// </summary>
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;

		public void Play()
		{
		}

		public void PlayDelayed(float delay)
		{
		}

		public void Stop()
		{
		}
	}
}
