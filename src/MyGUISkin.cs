/*
 * Keeps one scene-wide instance in the static skin field, alongside button textures and a
 * pressed-state tint held per ButtonSkin; whichever component runs Start first becomes that
 * instance.
 */
using System;
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// GUISkin拡張クラス
/// </summary>
class MyGUISkin : MonoBehaviour
{
	private const string LABEL = "[AG06Lib]";
	private const string DEBUGKEY = "valravio";

	public static MyGUISkin skin;
	public UnityEngine.Texture testTex { get; set; }
	public ButtonSkin button;

	private void Start ()
	{
		// Any later copy removes only its own component and leaves the first instance in place.
		if (skin != null) {
			Destroy (this);
			return;
		}
		skin = this;
	}
    
	[Conditional("UNITY_EDITOR")]
	private static void error (string msg)
	{
	}

	[Conditional("UNITY_EDITOR")]
	private static void Trace (string msg, bool addLine = true, bool dispConsole = true)
	{
	}


}

[System.Serializable]
class ButtonSkin
{
	public Texture tex;
	public Texture down_tex;
	public Color down_color = Color.white;
}
