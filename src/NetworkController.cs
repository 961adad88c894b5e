/*
 * Turns local mouse input into networked commands and applies the commands it receives.
 * FixedUpdate reads the mouse, ignores clicks on GUI buttons, and packs each command into a stream
 * whose first char selects the action; the stream goes to the server through the "m" RPC. The m
 * handler reads that char and then the same fields in the same order, so the writer and the reader
 * must change together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NetworkLib;
using X2D;

public class NetworkController : MyMonoBehaviour {

	public MyNetworkRigidbody2D r2d;
	public Cplayer Cplayer;
	public Player player;

	private float mousePosInterval = 0.06f;
	private int changeDirDistance = 100;

	private List<Rect> buttonRects = new List<Rect>();
	private int hitIndex = -1;
	private double mousePosTime;
	private Vector3 oldMousePos;

	/// <summary>
	/// When set, the next FixedUpdate does nothing except clear it, so it swallows exactly one
	/// step; being static, it is shared by every controller.
	/// </summary>
	public static bool pause;

	IEnumerator  Start ()
	{
		yield return 0;
		setButtonRects ();
	}
		
	void FixedUpdate () {

		if (pause) {
			pause = false;
			return;
		}

		if (Cplayer == null || Cplayer.isDead) {
			return;
		}

		if (Cplayer.distrubedPer > 0.8 && network.Time - mousePosTime > mousePosInterval) {
			mousePosTime = network.Time;
			
			Vector3 mousePos = Input.mousePosition;
			
			Vector3 target = Camera.mainCamera.ScreenToWorldPoint (mousePos);
			
			// The mouse must have moved more than 10 pixels since the last sent direction, because
			// the squared distance is compared with 100: a move of (6, 8) gives exactly 100 and
			// sends nothing.
			if ((mousePos - oldMousePos).sqrMagnitude > changeDirDistance) {
				target.z = 0;
				Vector3 dir = target - transform.position;
				
				MyByteStream stream = createStream('c');
				stream.Serialize(ref dir);
				
				networkView.RPCMode("m", MyRPCMode.Server, MyRPCDelayMode.Controller, stream);
				
				oldMousePos = mousePos;

			} 
		}

		if (InputLapper.GetMouseButtonDown(0)) {
			
			var mousePos = Input.mousePosition;
			
			// A press on a GUI button is recorded by hitButton and consumed here, so it neither
			// turns nor starts a charge.
			if(hitButton (mousePos, true)){
				return;
			}
			
			if (Cplayer.distrubedPer > 0.8) {
				mousePosTime = network.Time;
					
				Vector3 target = Camera.mainCamera.ScreenToWorldPoint(Input.mousePosition);

				if ((mousePos - oldMousePos).sqrMagnitude > changeDirDistance) {
					target.z = 0;
					Vector3 dir = target - transform.position;

					MyByteStream stream = createStream ('c');
					stream.Serialize(ref dir);
					// Only the click form of 'c' carries this flag, which makes m wrap the turn in
					// the rigidbody's teleport calls.
					bool teleport = true;
					stream.Serialize (ref teleport);

					networkView.RPCMode ("m", MyRPCMode.Server, MyRPCDelayMode.Controller, stream);

					oldMousePos = mousePos;
				} 
				
				Cplayer.ChargeStart ();
			}
		}
		
		if (InputLapper.GetMouseButtonUp(0)) {

			var mousePos = Input.mousePosition;
			
			// A release is swallowed only if it lands on the same button that took the press.
			if(hitButton (mousePos, false)){
				return;
			}

			Vector3 target = Camera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
			target.z = 0;
			Vector3 dir = target - transform.position;
			
			float charge = Cplayer.ButtonUp ();
			
			// Below full distrubedPer, the aimed direction is replaced by a random unit vector, so
			// the shot can go anywhere.
			if (Cplayer.distrubedPer < 1 ) {
				float rot = Random.Range (0, Mathf.PI * 2);
				
				float x = Mathf.Cos (rot);
				float y = Mathf.Sin (rot);
				dir = new Vector3 (x, y, 0);
			}
			
			if(Cplayer.isReadyFire){	
				var stream = createStream ('u');
				stream.Serialize (ref dir);
				stream.Serialize (ref charge);
				
				networkView.RPCMode ("m", MyRPCMode.Server, MyRPCDelayMode.Controller, stream);
			}
		}
	}
	
	public void OnChangeWeapon ()
	{
		Cplayer.ChangeWeapon ();
		networkView.RPCMode ("m", MyRPCMode.Server, createStream('w'));

	}

	MyByteStream createStream (char method)
	{
		MyByteStream stream = new MyByteStream ();
		stream.Serialize (ref method);
		return stream;
	}

	override public void m (MyByteStream s, INetworkMessageInfo info)
	{
		char method = '0';
		s.Serialize (ref method);

		switch (method) {

		case 'w':
			player.ChangeWeapon();
			break;

		case 'd':
			break;

		case 'u':
		case 'c':
			Vector3 dir = Vector3.zero;
			s.Serialize (ref dir);

			if(method=='u'){
				float charge = 0;
				s.Serialize (ref charge);

				player.ShootBullet (dir, charge, true);
			}

			else if(method=='c'){
				bool teleport = false;
				s.Serialize (ref teleport);

				if(teleport)
					r2d.TeleportBefore();

				player.ChangeDroidDirection (dir);
				
				if(teleport)
					r2d.TeleportAfter();
			}
			break;
		}
	}

	void setButtonRects ()
	{
		List<Rect> rects = buttonRects;
		rects.Clear ();	
		X2D.Display.GUIObj div = GUIController.SpriteController.SpriteRoot;

		for(int i = 0; i < div.NumChild; ++i){
			X2D.Display.GUIObj childButton = div.GetChildAt(i);

			if(!childButton.IsMouseEnabled){
				continue;		
			}
		
			// Maps each child's rect into screen space through the root's offset and scale: a
			// child at x 10 under a root at x 100 with scale 2 starts at x 120.
			Rect rect = new Rect(
				div.Rect.x + childButton.Rect.x * div.ScaleX, 
				div.Rect.y + childButton.Rect.y * div.ScaleY, 
				childButton.Rect.width * div.ScaleX,
				childButton.Rect.height * div.ScaleY);

			rects.Add (rect);
		}
	}

	bool hitButton (Vector2 mousePos, bool isDown)
	{
		// Flips y because mouse positions count up from the bottom while the rects count down from
		// the top; on a 640-pixel screen, mouse y 600 becomes 40.
		Vector2 hitPoint = new Vector2 (mousePos.x, Screen.height - mousePos.y); 

		bool result = false;
		for(int i = 0; i < buttonRects.Count; ++i){
			if(buttonRects[i].Contains(hitPoint)){
				if(isDown){
					hitIndex = i;	
					result = true;
				}else{
					if(hitIndex == i){
						result = true;	
					}
					hitIndex = -1;
				}
				break;	
			}
		}

		return result;
	}
private void Destroy(){
	Cplayer=null;
	player=null;
	buttonRects.Clear();
	buttonRects=null;
	r2d=null;
}
}
