/*
 * Moves forward each frame; deleteme explodes it and destroys it over the network after 0.02 s.
 */
using UnityEngine;
public class bomb : hitUnit {

void Update () {
	offsetLost();
	gofwd();
}


public override void deleteme ()
{
	explosion();
	network.Destroy(networkView,0.02f);
}

void OnTriggerEnter(Collider col)
{
	hitTarget(col.gameObject);
}
}
