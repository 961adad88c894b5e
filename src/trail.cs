/*
 * Homing projectile that leaves a trail of crumb objects. Start creates crmlen crumbs that share
 * its tag and point back to it. Each time the distance travelled passes tailfreq, the next crumb
 * in ring order moves to the current pose. deleteme removes the crumbs and the network object
 * after 0.02 seconds.
 */
using UnityEngine;
using VALRAVIO.Data;

public class trail : hitUnit
{
	float dist;
	int crmid;
	float tailfreq = 1.5f;
	GameObject[] crms = new GameObject[8];
	int crmlen = 6;

	protected override void Start()
	{
		base.Start ();
		
		for(int i=0;i<crmlen;i++)
		{
			
			crms[i] = (GameObject)Instantiate(ResourcesManager.GetResurces("server/crumb"),transform.position,transform.rotation);
			crumb cc = (crumb)crms[i].gameObject.AddComponent("crumb");
			cc.par = this;
			crms[i].tag = this.tag;
		}
	}

	void Update()
	{
		// The distance is built up from fspeed per frame, so a crumb is placed about every 1.5
		// units.
		dist += fspeed*Time.deltaTime;

		if(dist > tailfreq)
		{
			crms[crmid].transform.position = transform.position;
			crms[crmid].transform.rotation = transform.rotation;
			crmid++;
			if(crmid >= crmlen)
			{
				crmid = 0;
			}
			dist = 0;
		}		
		gohorming();
	}
	
	public override void deleteme()
	{
		for(int i=0;i<crmlen;i++)
		{
			Destroy(crms[i],0.02f);
		}
		network.Destroy(networkView,0.02f);
	}
	
    void OnTriggerEnter(Collider col)
    {
		hitTarget(col.gameObject);
    }
}
