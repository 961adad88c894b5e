/*
 * Sends this collider's trigger hits and delete requests to the hitUnit in par, which must be set.
 */
using UnityEngine;

public class crumb : hitUnit
{
	public hitUnit par;
	
	public override void deleteme ()
	{
		par.deleteme();
	}
	
	void OnTriggerEnter(Collider col){
		par.hitTarget(col.gameObject);
	}
}
