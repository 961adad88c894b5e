/*
 * Cycles four child planes through three groups of four materials on each setBG call.
 */
using UnityEngine;

public class BackgroundManager : MonoBehaviour {
	public static BackgroundManager self;

	public Material[] bgmat;
	private Renderer[] bgplane = new Renderer[4];

	public int curbg = 1;
	// Use this for initialization
	void Start () {
		self = this;

		for(int i=0; i<4; i++)
		{
			bgplane[i] = transform.FindChild("plane" + (i+1)).gameObject.renderer;
		}
	}

	void OnDestroy(){
		self = null;
	}

	public void setBG()
	{
		curbg ++;
		if(curbg > 3) curbg = 1;

		for(int i=0; i<4; i++)
		{
			// curbg 2 maps planes to bgmat 4..7, so bgmat needs twelve entries.
			int id = curbg * 4 + i - 4;
			bgplane[i].material = bgmat[id];
		}
	}
}
