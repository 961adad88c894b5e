/*
 * Each LateUpdate moves this marker to its bullet's x and y, keeping its own z. When the bullet's
 * view raises NetworkDestroy, the marker unsubscribes and hands itself to
 * InstatiateMasterBullet.Destroy.
 */
using UnityEngine;
using VALRAVIO.NetworkGame;

// チーム戦で弾につく目印 (赤: 敵の弾, 青: 味方の弾)。弾が消えたらプールへ戻る
public class follow : MonoBehaviour
{
	public bool isRed;

	Transform target;

	public void Set(Transform target, MyNetworkView view)
	{
		this.target = target;
		view.NetworkDestroy += lost;
	}

	void LateUpdate()
	{
		if(target != null)
			transform.position = new Vector3(target.position.x, target.position.y, transform.position.z);
	}

	void lost(MyNetworkView view)
	{
		view.NetworkDestroy -= lost;
		target = null;
		InstatiateMasterBullet.Destroy(this);
	}
}
