/*
 * Expanding hit zone: it hits whatever enters its trigger and grows each frame until wider than
 * exsize, then destroys itself.
 */
using UnityEngine;
public class Cexplode : hitUnit {
float exsize=3;
Vector3 shockspd=new Vector3(10,10,10);
public void setsize(float s)
{
	exsize=s;
}

/// <summary>
/// Grows 10 units per second on each axis, so from scale 0 it passes the default 3 after about 0.3
/// s.
/// </summary>
void Update () {
	if(transform.localScale.x > exsize)  
	Destroy(this.gameObject,0.1f);
	else
	transform.localScale+=shockspd*Time.deltaTime;
}
public override void deleteme ()
{
	hittype="null";
}

void OnTriggerEnter(Collider col)
{
    hitTarget(col.gameObject);
}
	
}
