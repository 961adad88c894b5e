/*
 * Orthographic camera that follows the local player, shifts parallax objects by its own movement,
 * and can zoom out when no foe is near. Static helpers measure the distance from a point to a
 * rotated rectangular wall and read the wall lists through currentCam, the latest awakened
 * instance, which is cleared on destroy. Update does nothing until NetworkManager reports the
 * local player.
 */
using UnityEngine;
using System.Collections;
using VALRAVIO;
using X2D;
using System.Collections.Generic;

public class cam : MonoBehaviour {
	

	
    Transform pTransform;
    Vector3 cpos;

    public List<GameObject> moveObj;
    public List<float> moveSpeed;
    
    public GameObject wall;
    public GameObject obj;
    
    Vector3 centerVec;
    
    float baseCamSize;
	
	static public cam currentCam = null;
	
	List<CEnemy>	otherP;
	List<CEnemy>	otherE;
	static int count = 0;
	bool isfirst = true;
	/// <summary>
	/// The base size is scaled by base height over BASE_SCREEN_LENGTH2; in portrait it is also
	/// scaled by the height ratio over the width ratio, so a screen twice as tall relative to the
	/// base rect as it is wide doubles it. Culling mask 1 renders only layer 0.
	/// </summary>
	void Awake() {
		currentCam = this;
		centerVec = Vector3.zero;
		cpos = transform.position;
		float size = camera.orthographicSize;
		float unitrate = DScreen.BaseRect.height / ScreenUtil.instance.BASE_SCREEN_LENGTH2;
		if(!ScreenUtil.IsLandscape) {
			float ht = (float)Screen.height / DScreen.BaseRect.height;
			float wt = (float)Screen.width  / DScreen.BaseRect.width;
			unitrate *= ht/wt;
		}
		
		baseCamSize = size * unitrate;
		camera.orthographicSize = baseCamSize;
		
		camera.cullingMask = 1;
		otherP = NetworkManager.GetOtherPlayer();
		otherE = NetworkManager.GetEnemys();
		
		
	}
	
	Vector3	camOldPos;
	float camSizeMult = 1;
	float camZoomSpeed = 0.8f;
	float camSizeMax = 1.6f;
	float camSizeMin = 1;
	
	float zoomDistNear = 15;
	float zoomDistFar = 20;
	bool isShowBoss = false;
	CEnemy boss;
	/// <summary>
	/// Keeps the camera 1 unit below the player, minus centerVec; following pauses while a boss is
	/// shown.
	/// </summary>
	void Update () {
		
		if(pTransform != null) {
			if(!isShowBoss)
			{
				cpos.x = pTransform.position.x - centerVec.x;
				cpos.y = pTransform.position.y - 1 - centerVec.y;
				transform.position = cpos;	
			}
			
			Vector2 offsetPos = transform.position - camOldPos;
			
			
			// Each object moves opposite to the camera's movement, times its speed (1 when
			// moveSpeed is shorter); a camera step of +2 in x with speed 0.5 moves it -1.
			for(var i = 0;i < moveObj.Count;i++)
			{
				GameObject moveTarget = moveObj[i];
				float s = 1;
				if(moveSpeed.Count > i)
				{
					s = moveSpeed[i];
				}
				move(moveTarget.transform,(-offsetPos.x) * s,(-offsetPos.y)*s);
			}
			camOldPos = transform.position;
			
			if(VersionManager.AppVariableView) {
				setCamSize();
			}
		}
		else {
			var player = NetworkManager.GetMySelf();
			if(player != null) {
				pTransform = player.transform;
				// Starts the first movement measurement at the player, so the parallax gets no
				// jump.
				if(isfirst)
					camOldPos = pTransform.position;
				isfirst = false;
			}
		}
	}
	
	void move(Transform t,float moveX,float moveY)
	{
		t.position = (new Vector3(t.position.x + moveX,t.position.y + moveY,t.position.z));
	}
	
	
	/// <summary>
	/// Finds the nearest enemy or opposing-tag player, stopping once one is under zoomDistNear; 99
	/// means none. Beyond 20 it zooms out at 0.8 per second up to 1.6x, under 15 it zooms back to
	/// 1x, and in between it holds.
	/// </summary>
	private void setCamSize() {
		float min = 99;
		
		foreach(var e in otherE) {
			if(min < zoomDistNear) break;
			Vector3 diff = pTransform.position - e.transform.localPosition;
			float mag =diff.magnitude;
			if(mag < min) {
				min = mag;
			}
		}
		
		foreach(var other in otherP) {
			if(min < zoomDistNear) break;
			if(pTransform.tag == other.tag) continue;
			Vector3 diff = pTransform.position - other.transform.localPosition;
			float mag =diff.magnitude;
			if(mag < min) {
				min = mag;
			}
		}
		
		if(min > zoomDistFar) {
			camSizeMult += Time.deltaTime * camZoomSpeed;
			if(camSizeMult > camSizeMax)
				camSizeMult = camSizeMax;
		}
		else if( min < zoomDistNear) {
			camSizeMult -= Time.deltaTime * camZoomSpeed;
			if(camSizeMult < camSizeMin)
				camSizeMult = camSizeMin;
		}
		
		camera.orthographicSize = baseCamSize * camSizeMult;
		
	}
	
	public void prepairBoss()
	{
		StartCoroutine(showBoss());
	}
	/// <summary>
	/// Pauses time, hides the first boss's joint model, and restores time within the same frame.
	/// </summary>
	private IEnumerator showBoss()
	{
		yield return new WaitForSeconds(0.5f);
		Time.timeScale = 0;
		isShowBoss = true;
		
		
		List<CEnemy> list = NetworkManager.GetEnemys();
		CEnemy boss = null;
		for(int i = 0;i < list.Count; i++) {
			CEnemy enm = list[i];
			if(enm.isBoss) {
				boss = enm;
				break;
			}
		}
		boss.jModel.SetActive(false);
		Time.timeScale = 1;
		isShowBoss = false;
	}
	
 
	/// <summary>
	/// Stores the world offset of a viewport point from the viewport center; Update subtracts it,
	/// so the player appears at that point, and (0.5,0.5) gives no offset.
	/// </summary>
	public static void SetCenter(Vector2 viewPort) {
		if(currentCam !=  null) {
			Vector3 wpos = currentCam.camera.ViewportToWorldPoint(viewPort);
			Vector3 cWpos = currentCam.camera.ViewportToWorldPoint(Vector2.one/2);
			currentCam.centerVec = new Vector3(wpos.x - cWpos.x,wpos.y - cWpos.y,0);
		}
		else {
			Debug.Log("can't found cam");
		}
	}
	
	public static IEnumerable<Transform> getWall() {
		
		var wall = currentCam.wall.transform;
		for(int i = 0;i < wall.childCount;i++) {
			yield return wall.GetChild(i);
		}
	}
	
	/// <summary>
	/// Yields wall children first, then obj children; currentCam must be set.
	/// </summary>
	public static IEnumerable<Transform> getObject() {
		
		var wall = currentCam.wall.transform;
		for(int i = 0;i < wall.childCount;i++) {
			yield return wall.GetChild(i);
		}
		
		var obj = currentCam.obj.transform;
		for(int i = 0;i < obj.childCount;i++) {
			yield return obj.GetChild(i);
		}
	}
	
	public static float getWallDistance(Transform point,Transform wall) {
		var dummy = Vector2.zero;
		return getWallDistance(point,wall,out dummy,false);
	}
	public static float getWallDistance(Transform point,Transform wall,out Vector2 farVector,bool isnomlize) {
		return getWallDistance(point,wall,out farVector,isnomlize,null);
	}
	/// <summary>
	/// Treats the wall as a rectangle: h_slar is half its long axis, v half its thickness, and both
	/// are rotated with the wall. walledge receives the two ends relative to the point. Example: an
	/// unrotated wall scaled (10,1) at the origin, with the point at (0,3), returns
	/// |cross((5,0),(0,3))|/5 - 0.5 = 2.5, and farVector (0,2.5).
	/// </summary>
	public static float getWallDistance(Transform point,Transform wall,out Vector2 farVector,bool isnomlize,Vector2[] walledge) {
		Vector2 h_slar = new Vector2(1,0) * wall.lossyScale.x/2;
		float v = wall.lossyScale.y/2;
		bool flag = true;
		Vector2 baseV = new Vector2(0,1);
		if(wall.lossyScale.x < wall.lossyScale.y) {
			flag = false;
			h_slar = new Vector2(0,1) * wall.lossyScale.y/2;
			v = wall.lossyScale.x /2;
			baseV = new Vector2(-1,0);
		}
		
		
		Vector2 diff = point.position - wall.position;
		Quaternion rot = wall.rotation;
		h_slar = rot*h_slar;
		baseV = rot*baseV;
		Vector2 center = wall.position;
		Vector2 start = center + h_slar;
		Vector2 end = center -  h_slar;
		
		Vector2 point2 = point.position;
		
		if(walledge != null && walledge.Length >= 2) {
			walledge[0] = -diff - h_slar;
			walledge[1] = -diff + h_slar;
		}
		Vector2 cpoint2 = point2+baseV;
		bool line = false;
		Vector2 wallNearVec = Vector2.zero;
		
		// The signs of the cross products of the normal with the vectors to both ends show whether
		// the point lies past an end of the wall.
		if(cross(cpoint2-point2,cpoint2 - end) > 0 && cross(cpoint2-point2,cpoint2 - start) > 0) {
			line = true;
			wallNearVec = end - point2;
		}
		else if(cross(cpoint2-point2,point2 - end) < 0 && cross(cpoint2-point2,cpoint2 - start) < 0) {
			line = true;
			wallNearVec = start - point2;
		}
		
		bool isUpDown = false;
		if(Vector2.Dot(diff,baseV) < 0 ) {
			wallNearVec -= baseV*v;
		}
		else {
			isUpDown = true;
			wallNearVec += baseV*v;
		}
		
		// Recomputes the axes and keeps the distance to the end only when both cross products
		// share a sign.
		if(line) {
			
			if(flag){
				h_slar = new Vector2(1,0) * wall.lossyScale.x/2;
				v = wall.lossyScale.y/2;
				baseV = new Vector2(0,1);
			}
			else {
				h_slar = new Vector2(0,1) * wall.lossyScale.y/2;
				v = wall.lossyScale.x/2;
				baseV = new Vector2(-1,0);
			}
			h_slar = rot*h_slar;
			baseV = rot*baseV;
			center = wall.position;
			start = center + h_slar;
			end = center -  h_slar;
		
			point2 = point.position;
			
			cpoint2 = point2+baseV;
			float cross1 = cross(cpoint2-point2,cpoint2 - end);
			float cross2 = cross(cpoint2-point2,cpoint2 - start);
			if(cross1 * cross2 > 0) {
				farVector = -wallNearVec;
				if(isnomlize)
					farVector.Normalize ();
				return wallNearVec.magnitude;
			}
		}
		if(isUpDown) 
			baseV = -baseV;
		farVector = -baseV;	
		// Perpendicular distance to the wall's center line minus half its thickness, floored at 0.
		float distance = Mathf.Abs(cross(start-center,point2 - center))/(start-center).magnitude - v;
		if(distance < 0)
			distance = 0;
		if(!isnomlize)
			farVector = farVector * distance;
		return distance;
	}
	/// <summary>
	/// Unit direction away from the wall: from an end toward the point when it lies past that end,
	/// otherwise the normal on the point's side.
	/// </summary>
	public static Vector2 getfarVector(Transform point,Transform wall) {
		Vector2 h_slar = (new Vector3(1,0) * wall.lossyScale.x/2);
		Vector2 baseV = new Vector2(0,1);
		if(wall.lossyScale.x < wall.lossyScale.y) {
			h_slar = new Vector2(0,1) * wall.lossyScale.y/2;
			baseV = new Vector2(1,0);
		}
		
		
		Vector2 diff = point.position - wall.position;
		Quaternion rot = wall.rotation;
		h_slar = rot*h_slar;
		baseV = rot*baseV;
		Vector2 center = wall.position;
		Vector2 start = center + h_slar;
		Vector2 end = center -  h_slar;
		
		Vector2 point2 = point.position;
		Vector2 cpoint2 = point2+ (baseV );
		if(cross(cpoint2-point2,cpoint2 - end) > 0 && cross(cpoint2-point2,cpoint2 - start) > 0) {
			Vector2 v3 = (start-point2);
			return -v3.normalized;
		}
		else if(cross(cpoint2-point2,point2 - end) < 0 && cross(cpoint2-point2,cpoint2 - start) < 0) {
			Vector2 v3 = (end-point2);
			return -v3.normalized;
		}
		
		
		if(Vector2.Dot(diff,baseV) > 0) 
			baseV = -baseV;
		return -baseV;	
	}
	/// <summary>
	/// z of the 2D cross product; positive when b lies counterclockwise of a.
	/// </summary>
	private static float cross(Vector2 a,Vector2 b) {
		return a.x*b.y - a.y*b.x;
	}
	
	void OnDestroy() {
		if(currentCam == this) {
			currentCam = null;
		}
	}
}
