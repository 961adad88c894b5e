/*
 * Keeps one UI camera: on wake, an instance that LayoutController does not return as its camera
 * moves its children under the UI root and destroys itself, while Init gives the kept one an
 * orthographic Camera and logs screen and world conversions.
 */
using UnityEngine;
using ZendaVel.Layout;
public class UICamera : MonoBehaviour {
	public static bool IsMain = false;
	private Transform _UIRoot;
	public Camera Camera;
	
#region Awake
	private void Awake(){
		// static check
		
		if( LayoutController.GetUICamera(this) != this ){
			// this is not main
			Transform thisUI = LayoutController.UIRoot;
			// Setting a child's parent removes it from this transform, so index 0 is always the
			// next child still to move.
			while( transform.childCount > 0 ){
				Transform currentChild = transform.GetChild(0);
				currentChild.parent = thisUI;
			}
			while( transform.childCount > 0 ){
				Transform currentChild = _UIRoot.transform;
				currentChild.parent = thisUI;
			}
			Destroy( gameObject );
		}
	}
#endregion Awake
	public void Init( Transform _UIRoot ){
		this._UIRoot = _UIRoot;
		Camera = gameObject.AddComponent<Camera>();
		Camera.orthographic = true;
		Debug.Log( Camera.ScreenToWorldPoint( new Vector3( 500, 0, 0 ) ) );
		Debug.Log( Camera.ViewportToScreenPoint( new Vector3( 1, 0, 0 ) ) );
		Debug.Log( Camera.WorldToScreenPoint( new Vector3( 500, 0, 0 ) ) );
		Debug.Log( Screen.width + " " + Screen.height );
		Debug.Log( Camera.pixelWidth + " " + Camera.pixelHeight );
	}
}
