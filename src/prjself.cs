/*
 * Short-lived hit area that schedules its network destroy 0.2 seconds ahead and hits via
 * hitTarget.
 */
using UnityEngine;

public class prjself : hitUnit
{
	void Update()
	{
		offsetLost();
		network.Destroy(networkView,0.2f);
	}
	
    void OnTriggerEnter(Collider col)
    {
		hitTarget(col.gameObject);
    }
}
