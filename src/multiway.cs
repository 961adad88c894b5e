/*
 * Splits one shot into xway bullets 15 degrees apart, centred on its own heading, then
 * network-destroys itself. For example, xway 3 gives offsets of -15, 0 and 15 degrees.
 */
using UnityEngine;
using System.Collections.Generic;

// xway 方向に扇状に弾を撃ち分ける (model 9000 の見えない弾)
public class multiway : hitUnit
{
	const float wayAngle = 15f;	// 弾と弾の間の角度

	public override void setPrjPrm(Dictionary<string,int> h)
	{
		int xway = h["xway"];
		Dictionary<string,int> p = new Dictionary<string,int>(h);
		p["xway"] = 0;

		for(int i = 0; i < xway; i++)
		{
			Quaternion rot = transform.localRotation * Quaternion.AngleAxis((i - (xway - 1) / 2f) * wayAngle, Vector3.forward);
			shootBullet(transform.localPosition, rot, p, hitlevel, gen_count + 1);
			p.Remove("sound");	// 音は 1 発だけ
		}

		network.Destroy(this.networkView, 0);
	}
}
