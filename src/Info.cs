/*
 * Shows a frame-rate readout. Update samples two frame counters each frame and, about once a
 * second, moves the count of FixedUpdate calls into ffps. OnGUI draws only the fps value as white
 * text on a black texture built in Start.
 */
using UnityEngine;
using VALRAVIO.Data;
using VALRAVIO.Lib;
using X2D;

public class Info : MonoBehaviour
{
	int fps;
	int sfps;
	int ffpsc;
	int ffps;
	
	public static Texture2D bg;
	
	float time;

	public static string testString;
	
	FPSCounter fpsc = new FPSCounter(FPSCounter.DeltaType.Unity);
	FPSCounter sfpsc = new FPSCounter(FPSCounter.DeltaType.System);
	
	void Start()
	{
		// bg is static and shared by all instances, so a texture left by an earlier instance is
		// destroyed before it is replaced.
		if(bg != null)
			Destroy(bg);
		bg = new Texture2D(2,2,TextureFormat.RGBA32,false);
		bg.SetPixels(0,0,2,2,new Color[4]{Color.black,Color.black,Color.black,Color.black});
		bg.Apply();
	}

	void Update()
	{
		fps = (int)fpsc.GetFPS();
		sfps = (int)sfpsc.GetFPS();
		
		if((Time.time - time) > 1)
		{
			ffps = ffpsc;
			time = Time.time;
			ffpsc = 0;
		}
	}
	
	void FixedUpdate()
	{
		ffpsc++;
	}
	
	void OnGUI()
	{
		GUIStyle myStyles = new GUIStyle();
		myStyles.normal.background = bg;
		
		myStyles.normal.textColor = Color.white;
		
		myStyles.fontSize = 20;
		// The label starts at the right edge of DScreen.BlackRect.
		GUI.Label(new Rect(DScreen.BlackRect.width,0,60,22),"fps " + fps,myStyles);
	}	
}
