/*
 * Projectile with fixed hit values that schedules its network destroy two seconds after Start and
 * hits only through triggers.
 */
using UnityEngine;

public class projectile2 : hitUnit
{

	protected override void Start()
	{
		base.Start ();
		network.Destroy(this.networkView,2f);
		hittype = "prj";
		hitpow = 3;
		hitdmg = 100;
		hitfrc = 100;
	}

	void Update()
	{

	}

    void OnTriggerEnter(Collider col)
    {
		hitTarget(col.gameObject);
    }
}
