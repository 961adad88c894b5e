/*
 * Forward-moving projectile whose scale grows by a preset row of [x rate, x limit, y rate, y
 * limit] chosen by transid. setPrjPrm writes default form_x and form_y values of 100 into the
 * caller's dictionary before the base call. Each axis stops at its limit.
 */
using UnityEngine;
using System.Collections.Generic;

public class trans : hitUnit
{
	Vector3 transv;
	float spdmlt;
	int xlim,ylim;
	
	/// <summary>
	/// Row 0 is all zeros, so that transid never grows.
	/// </summary>
	int[][] transtype = new int[][]{
						new int[4],
						new int[4]{0, 999, 100, 8},
						new int[4]{100,8,30,4},
						new int[4]{50,999,0,999},
						new int[4]{30,8,30,8},
						new int[4]{0,1,50,8},
						new int[4]{200,4,200,4},
						new int[4]{0,1,300,8},
						};
	
	bool tflag = true;
	
	public override void setPrjPrm(Dictionary<string,int> h)
	{	
		if(!h.ContainsKey("form_x"))
		{
			h["form_x"] = 100;
		}
		
		if(!h.ContainsKey("form_y"))
		{
			h["form_y"] = 100;
		}
		//form
		base.setPrjPrm(h);
		spdmlt = fspeed;
		// Rates are per second and scaled by fspeed/100: transid 2 with fspeed 10 gives growth of
		// (10,3) with limits 8 and 4.
		transv = new Vector3(transtype[h["transid"]][0] * spdmlt / 100,transtype[h["transid"]][2] * spdmlt / 100,0);
		xlim = transtype[h["transid"]][1];
		ylim = transtype[h["transid"]][3];
	}
	
	void Update()
	{
		offsetLost();
		gofwd();
		
		if(tflag)
		{
			transform.localScale += transv * Time.deltaTime;
			
			// Clamping an axis also forces z to 1 and stops that axis's growth.
			if(transform.localScale.x > xlim)
			{
				transform.localScale = new Vector3(xlim,transform.localScale.y,1);
				transv.x = 0;
			}
			
			if(transform.localScale.y > ylim)
			{
				transform.localScale = new Vector3(transform.localScale.x,ylim,1);
				transv.y = 0;
			}
		}
	}
	
    void OnTriggerEnter(Collider col)
    {
		hitTarget(col.gameObject);
    }
}
