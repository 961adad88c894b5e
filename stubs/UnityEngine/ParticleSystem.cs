// Stand-in for Unity's ParticleSystem: it keeps whether it plays and emits, and draws nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}
}
