// Stand-in for Unity's Ping: the game only keeps one in a field. Nothing is sent.
namespace UnityEngine
{
	public sealed class Ping
	{
	}
}
