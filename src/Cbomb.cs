/*
 * Spawns explPrefab, unrotated, at the position given to the expl RPC.
 */
using UnityEngine;
using NetworkLib;

public class Cbomb : MyMonoBehaviour
{
	public GameObject explPrefab;
	
	[MyRPC]
	void expl(Vector3 pos)
	{
		Instantiate(explPrefab,pos,Quaternion.identity);
	}
}
