/*
 * Straight-moving projectile that moves with gofwd and hits via hitTarget.
 */
using UnityEngine;

public class projectile : hitUnit
{

	void Update()
	{
		offsetLost();
		gofwd();
	}

    void OnTriggerEnter(Collider col)
    {
		hitTarget(col.gameObject);
    }
}
