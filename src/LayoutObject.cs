/*
 * Parents this game object under the shared UI root on wake, creating that root first if it does
 * not exist yet, and adds a mesh renderer and mesh filter when it has no renderer.
 */
using UnityEngine;
using ZendaVel.Layout;

public class LayoutObject : MonoBehaviour {
	public static string DEFAULT_MATERIAL = "Mobile/Particle/AlphaBlended";
	
	public int x, y;
	public Texture2D texture;
	
	private void Awake(){
		// 부모설정
		Debug.Log("awake");
		if( LayoutController.UIRoot == null ){
			LayoutController.Init();
		}
		transform.parent = LayoutController.UIRoot.transform;
		if( renderer == null ){
			// renderer - set
			MeshRenderer _render = this.gameObject.AddComponent<MeshRenderer>();
			_render.material = new Material( Shader.Find( DEFAULT_MATERIAL ) );
			
			MeshFilter _filter = this.gameObject.AddComponent<MeshFilter>();
		}
	}
}
