/*
 * Keeps one persistent component that tracks screen orientation and manages a shared dark loading
 * overlay. Update raises ChangeOrientation and a one-shot callback once Screen.width and height
 * agree with a new orientation, and ScreenRotation requests an orientation and stores that
 * callback. Awake builds the overlay textures, so BlackScreenOn depends on it having run.
 * BlackScreenOut fades the overlay and then detaches it.
 */
using UnityEngine;
using System.Diagnostics;

using X2D;
using X2D.Display;
using X2D.Animation;

	public class ScreenUtil : MonoBehaviour {

		private const string LABEL = "[ScreenUtil]";
		private const string DEBUGKEY = "scene";
	
		private static GUIObj gsobj;
		private static Camera spriteCamera;

		private static Texture2D OverBG = null;
		private static Texture2D OverTexture = null;

		private static Bitmap blackScreen = null;
		private static Bitmap loading  = null;

		private static bool isScreenSetUP = false;

		private static DTweener.CompleteFunc fo;

		public delegate void CallFunc();

		public int BASE_SCREEN_LENGTH1 = 800;
		public int BASE_SCREEN_LENGTH2 = 480;
		
		private static ScreenUtil mySelf = null;
		public static ScreenUtil instance
		{
			get{
				return mySelf;
			}
		}

		private ScreenOrientation beforeOrientation;
		public static bool IsLandscape;
    	public static event CallFunc ChangeOrientation;
    	private static CallFunc callChangeOrientation;
    
		void Awake()
		{
			
			// A second instance removes only its own component and leaves the first one
			// registered.
			if (mySelf)
			{
				Destroy(this);
				return;
			}
			mySelf = this;
			
			beforeOrientation = Screen.orientation;
			
			if(Screen.width > Screen.height)
			{
				IsLandscape = true;
			}
			else
			{
				IsLandscape = false;
			}
			
			
			OverTexture = (Texture2D)Resources.Load("layout/GUI/loading");
			
			OverBG = new Texture2D(2,2,TextureFormat.RGBA32,false);
			
			// Each channel is 0x28/256, a dark grey that fills the 2x2 overlay texture.
			Color col = new Color(0x28 / 256f, 0x28 / 256f, 0x28 / 256f);

			OverBG.SetPixels(0, 0, 2, 2, new Color[]{col, col, col, col});
			OverBG.Apply();
		}
		
		void Update()
		{
			// The orientation can change before the reported size does; change stays false until
			// the sizes match, so beforeOrientation keeps its old value and the check repeats next
			// frame.
			if(beforeOrientation != Screen.orientation)
			{
				bool change = false;
				
				if(Screen.orientation == ScreenOrientation.LandscapeLeft ||
					 Screen.orientation == ScreenOrientation.LandscapeRight ||
					 Screen.orientation == ScreenOrientation.AutoRotation)
			   {
			      	if(Screen.width > Screen.height)
			      	{
						change = true;
			      	}
					IsLandscape = true;
				}
				else if(Screen.orientation == ScreenOrientation.Portrait ||
						Screen.orientation == ScreenOrientation.PortraitUpsideDown)
				{
			      	if(Screen.height > Screen.width)
			      	{
						change = true;
			      	}
					IsLandscape = false;
				}
				
				if(change)
				{
					if(ChangeOrientation != null)
					{
						ChangeOrientation();
					}

			    	if(callChangeOrientation != null)
			    	{
			    		callChangeOrientation();
			    		// Cleared after the call, so each ScreenRotation callback runs at most
			    		// once.
			    		callChangeOrientation = null;
			    	}
			    	
					beforeOrientation = Screen.orientation;
				}
			}
		}

		public static Texture2D getOverTexture
		{
			get
			{
				return OverTexture;
			}
		}

		public static void BlackScreenOn(GUIObj layer, DTweener.CompleteFunc callFunc, bool isTween = true)
		{
			SceneManager.IsLoading = true;
			
			if(blackScreen == null)
			{
				blackScreen = new Bitmap(new Rect(0,0,800, 485), OverBG);
				blackScreen.IsMouseEnabled = true;
				blackScreen.ID = "null";
			
				loading = new Bitmap(new Rect(526, 432, 256, 32), OverTexture);
				blackScreen.AddChild(loading);
			}
			
			// Detaching first lets the overlay be re-added to OverScreen even while it is still
			// attached.
			if(blackScreen.Parent != null)
			{
				blackScreen.Parent.RemoveChild(blackScreen);
			}
			
			SceneManager.OverScreen.AddChild(blackScreen);
			
			// With tweening, callFunc becomes the completion function of the overlay's alpha
			// tween; without it, both become opaque and callFunc runs at once.
			if(isTween)
			{
				blackScreen.Color.a = 0;
				DTweener.AddTween(loading , 0,0.5f, 0,1, DTweener.Types.Alpha);
				DTweener.AddTween(blackScreen , 0,0.5f, 0,1, DTweener.Types.Alpha, callFunc);
			}
			else
			{
				loading.Color.a = 1;
				blackScreen.Color.a = 1;
				if(callFunc != null)
				{
					callFunc(new CompleteFuncArg());
				}
			}
		}
		
		public static void BlackScreenOut(GUIObj layer, bool isWait = false)
		{
			// With isWait true, or before any BlackScreenOn, nothing happens and IsLoading keeps
			// its value.
			if(!isWait && blackScreen != null)
			{
				
				SceneManager.IsLoading = false;
				
				DTweener.AddTween(loading, 0,0.5f, 1,0, DTweener.Types.Alpha);
				DTweener.AddTween(blackScreen, 0,0.5f, 1,0, DTweener.Types.Alpha , new DTweener.CompleteFunc((CompleteFuncArg a) => {
			    	BlackScreenRemove();
			    	return;
			    } ));
			}

		
		
		}

		public static void BlackScreenRemove()
		{
			if(blackScreen.Parent != null)
			{
				blackScreen.Parent.RemoveChild(blackScreen);
			}
		}

		
		public static float pixelTocm(float pixel)
		{
			// Example: 320 pixels at 160 dpi is 2 inches, and 2 × 2.54 gives 5.08 cm.
			return pixel / Screen.dpi * 2.54f;
		}



		public static void DScreenInit()
		{
			DScreen.Init();
			// Uses the singleton, so Awake must already have run.
			mySelf.gameObject.AddComponent<GUIController>();
			DontDestroyOnLoad(GUIController.SpriteController.Camera);
			DontDestroyOnLoad(GameObject.Find("spriteParent"));
		}

		public static bool ScreenRotation(ScreenOrientation orientation)
		{
			return ScreenRotation(orientation, null);
		}

		public static bool ScreenRotation(ScreenOrientation orientation, CallFunc callfunc)
		{
			// Returns false and leaves any pending callback when the orientation is already set;
			// otherwise callfunc replaces the pending one.
			if(Screen.orientation == orientation)
		    {
		    	return false;
		    }

		    Screen.orientation = orientation;
		    
		    callChangeOrientation = callfunc;

    		return true;
		}
		
		public static bool ScreenRotation(bool isLandscape)
		{
			return ScreenRotation(isLandscape, null);
		}
		
		public static bool ScreenRotation(bool isLandscape, CallFunc callfunc)
		{
			// Compares against IsLandscape and returns true whenever it differs, even if the inner
			// call found the orientation already set.
			if(IsLandscape == isLandscape)
			{
				return false;
			}
			else if(isLandscape)
			{
				ScreenRotation(ScreenOrientation.LandscapeLeft, callfunc);
    			return true;
    		}
    		
    		ScreenRotation(ScreenOrientation.Portrait, callfunc);
    		return true;
		}

		void OnDestroy()
		{
			// The duplicate destroyed in Awake also ends up here, and it must not clear the
			// registered instance or its callback.
			if (mySelf != this) return;
			mySelf = null;
			
			callChangeOrientation = null;
		}
		
		/// <summary>
		/// Calls to these methods are compiled only when UNITY_EDITOR is defined.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		static void error(object msg)
		{
		}

		[Conditional("UNITY_EDITOR")]
		static void Trace(object msg, bool addLine = true, bool dispConsole = true)
		{
		}
	}
