/*
 * Spins the object around z at rsp degrees per second, 2000 by default.
 */
using UnityEngine;

public class rotate : MonoBehaviour
{
	public float rsp = 2000.0f;
	
	void FixedUpdate ()
	{
		transform.Rotate(0,0,rsp*Time.deltaTime);	           
	}
}
