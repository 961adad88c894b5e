/*
 * Plays a short loss effect when the watched network view is destroyed. For pooled models it also
 * detaches the first child, restores that child's scale and returns it to the bullet model pool.
 * Init must run to subscribe, and OnDestroy unsubscribes.
 */
using UnityEngine;
using NetworkLib;
using VALRAVIO.Data;
using VALRAVIO.NetworkGame;

public class prjlost : MonoBehaviour
{
	
	MyNetworkView view;
	
	bool acflag = true;
	
	public bool action = true;
	public int modelID = -1;

	public void Init(MyNetworkView view)
	{
		this.view = view;
		view.NetworkDestroy += lostEfx;
	}

	void OnApplicationQuit()
	{
		acflag = false;
	}
	
	void lostEfx(MyNetworkView view)
	{
		if(!action)
			return;
		
		GameObject efx = (GameObject)Instantiate(ResourcesManager.GetResurces("model/efx/prjLost"),transform.position,Quaternion.identity);
		// The effect object removes itself after half a second.
		Destroy(efx, 0.5f);

		if(modelID > 0)
		{
			Transform obj = transform.GetChild(0);
			obj.parent = null;
			// Unparenting keeps the world scale, so the child's local scale now includes the
			// parent's. Dividing restores it: a child at 1 under a parent at 2 becomes 2 and then
			// 1 again.
			obj.transform.localScale = new Vector3(obj.transform.localScale.x / transform.localScale.x, obj.transform.localScale.y / transform.localScale.y, obj.transform.localScale.z / transform.localScale.z);
			
			InstatiateMasterBullet.setBulletModelPool(modelID, obj.gameObject);
		}
	}

	void OnDestroy()
	{
		view.NetworkDestroy -= lostEfx;
		view = null;
	}
}
