/*
 * Exposes one static, writable int, DebugSceneOnly, for other code to read.
 */
namespace ZendaVel.TScreen
{
	/// <summary>
	/// カメラレイヤー.
	/// </summary>
	internal class CameraLayer
	{
		
		public CameraLayer()
		{}
		
		public static int DebugSceneOnly = 21;
	}
}
