// Stand-in for Unity's enums of the screen, of cameras and of textures.
namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation
	}

	public enum CameraClearFlags
	{
		Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
	}
}
