/*
 * Homing projectile that explodes when deleted and passes trigger contacts to hitTarget.
 */
using UnityEngine;

public class missile : hitUnit {

	void Update()
	{
		offsetLost();
		gohorming();
		
	}
	public override void deleteme()
	{
		explosion();
		network.Destroy(networkView,0);
	}
    void OnTriggerEnter(Collider col)
    {
		hitTarget(col.gameObject);
    }

}
