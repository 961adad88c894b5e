/*
 * Forward-moving projectile that widens mostly along x by a fixed step per frame, so its growth
 * follows the frame rate.
 */
using UnityEngine;

public class ripple : hitUnit
{

	void Update()
	{
		offsetLost();
		gofwd();
		transform.localScale += new Vector3(0.1f,0.01f,0.01f);		
	}

    void OnTriggerEnter(Collider col)
    {
		hitTarget(col.gameObject);
    }
}
