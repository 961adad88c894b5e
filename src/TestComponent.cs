/*
 * Micro-benchmarks of Unity and C# operations. Each method reads System.Environment.TickCount,
 * runs a fixed number of loop iterations, reads it again and logs the elapsed milliseconds through
 * Debug.Log. Start raises the target frame rate and then calls Test. The nested StateC, StateS and
 * StateSB types each hold 16 bytes behind an indexer: as a class with an array, as a struct
 * wrapping an array, and packed into four uints, so that StackHeapTest can compare the cost of
 * copying each. TestClass supplies a component with an empty method, and CSTransform adds a SetX
 * extension to Transform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TestComponent : MonoBehaviour, ITest {

	private GameObject[] r_view = new GameObject[8]; 
	private GameObject[] l_view = new GameObject[8];
	/// <summary>
	/// Test assigns this field on every iteration of its lookup loop, so afterwards it holds the
	/// "core" child of the loaded model.
	/// </summary>
	private Transform doll;
	private Transform body;
	private Transform head;
	private Transform c_head;
	private Transform c_arm1;
	private Transform c_arm2;
	private Transform c_leg1;
	private Transform c_leg2;
	private GameObject l_blink;
	private GameObject r_blink;
	private GameObject atc_view;
	private GameObject ch_eff;
	private GameObject ch_eff2;
	private GameObject[] anim_atc = new GameObject[4];
	/// <summary>
	/// sleep clears this flag when it starts and sets fin after the wait ends.
	/// </summary>
	private bool first = true;
	private bool fin = false;
	private bool finu = false;
	private bool finf = false;
	// Use this for initialization
	void Awake () {
	}

	void Start () {
		Application.targetFrameRate = 100;
		Test();
	}

	/// <summary>
	/// Times an empty loop of count iterations as a baseline, then the same count of child lookups
	/// by name, so the gap between the two logs is roughly the cost of the lookups.
	/// </summary>
	public void Test(){
		int ms = 0;
		int diff = 0;
		int count = 100000;
		// This local GameObject hides the doll field, which is why the loop below assigns through
		// this.doll.
		GameObject doll = (GameObject)Resources.Load("model/chr/doll01");
		Transform dolltr = doll.transform;
		
		ms = System.Environment.TickCount;
		for (int i = 0; i < count; ++i) {
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("foreach: "+diff+" ms");
		

		ms = System.Environment.TickCount;
		for (int i = 0; i < count; ++i) {
			this.doll = dolltr.FindChild("core");
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("find: "+diff+" ms");
	}
	/// <summary>
	/// The first loop starts a coroutine on each pass. The second only calls testco, and that just
	/// creates the iterator, because an iterator body does not run until it is enumerated.
	/// </summary>
	public void corutine()
	{
		int ms = 0;
		int diff = 0;
		int count = 100000;

		ms = System.Environment.TickCount;
		for (int i = 0;i < count;++i)
		{
			StartCoroutine(testco(true));
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("cor: "+diff+" ms");


		ms = System.Environment.TickCount;
		for (int i = 0;i < count;++i)
		{
			testco(true);
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("fun: "+diff+" ms");
	}

	IEnumerator testco(bool istest)
	{
		// When istest is true the routine yields once, so a started coroutine resumes on the next
		// frame and then ends.
		if (istest)
			yield return 0;
	}


	/// <summary>
	/// Compares magnitude, which takes a square root, with sqrMagnitude, which does not, over
	/// 100,000,000 reads of the zero vector.
	/// </summary>
	public void mag()
	{
		int ms = 0;
		int diff = 0;
		int count = 100000000;
		Vector3 origin = new Vector3 (0, 0, 0);
		Vector3 target = new Vector3 (1, 1, 0);
		transform.localEulerAngles = new Vector3 (0, 0, 45.0f);

		ms = System.Environment.TickCount;
		for (int i = 0;i < count;++i)
		{
			float mag = origin.magnitude;
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("mag: "+diff+" ms");
		ms = System.Environment.TickCount;
		for (int i = 0;i < count;++i)
		{
			float mag = origin.sqrMagnitude;
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("sqmag: "+diff+" ms");
	}

	/// <summary>
	/// The first loop computes Vector3.Angle each time. The second only reads back the z rotation
	/// of 45 degrees that was set just above.
	/// </summary>
	public void euler()
	{
		int ms = 0;
		int diff = 0;
		int count = 1000000;
		Vector3 origin = new Vector3 (0, 0, 0);
		Vector3 target = new Vector3 (1, 1, 0);
		transform.localEulerAngles = new Vector3 (0, 0, 45.0f);
		
		ms = System.Environment.TickCount;
		for (int i = 0; i < count; ++i) {
			float angle = Vector3.Angle(origin, target);
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("cal: "+diff+" ms");
		
		ms = System.Environment.TickCount;
		for (int i = 0; i < count; ++i) {
			float angle = transform.localEulerAngles.z;
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("trans: "+diff+" ms");
	}
	IEnumerator sleep(float sec){
		first = false;

		Debug.Log ("start "+Time.time);
		// WaitForSeconds counts scaled game time, so the Time.time values in the two logs differ
		// by about sec.
		yield return new WaitForSeconds( sec );
		fin = true;
		Debug.Log ("fin "+Time.time);
	}


	/// <summary>
	/// Both loops compute the same dot product, 2*3 + 5*4 = 26: once through Vector2.Dot and once
	/// written out inline.
	/// </summary>
	public void trigonometric () {
		Vector2 v1 = new Vector2 (2.0f, 5.0f);
		Vector2 v2 = new Vector2 (3.0f, 4.0f);
		
		int ms = 0;
		int diff = 0;
		int count = 1000000;
		ms = System.Environment.TickCount;
		for (int i = 0; i < count; ++i) {
			float dot = Vector2.Dot(v1, v2);
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("sin: "+diff+" ms");

		ms = System.Environment.TickCount;
		for (int i = 0; i < count; ++i) {
			float dot = v1.x*v2.x + v1.y*v2.y;
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("root: "+diff+" ms");
	}

	/// <summary>
	/// Compares generic AddComponent with the string overload, 800 times each, on one shared
	/// GameObject.
	/// </summary>
	public void addComponentTest2()
	{
		int ms = 0;
		int diff = 0;
		GameObject g = new GameObject();
		
		ms = System.Environment.TickCount;
		int cnt = 800;
		for (int i = 0;i < cnt;++i) {
			TestClass a = g.AddComponent<TestClass>();
			// Destroy is deferred until the end of the frame, so the components added in this loop
			// pile up on g while it runs.
			GameObject.Destroy(a);
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("<test>: "+diff+" ms");

		ms = System.Environment.TickCount;
		for (int i = 0;i < cnt;++i) {
			Component a = g.AddComponent("TestClass");
			GameObject.Destroy(a);
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("(test): "+diff+" ms");
	}
	public void AddComponentTest()
	{
		int ms = 0;
		int diff = 0;
		GameObject obj = (GameObject)Resources.Load ("projectile/horming");
		obj.SetActive (true);
		GameObject g = new GameObject ();
		
		ms = System.Environment.TickCount;
		// Writes a zero local position a million times to give a per-call cost for a simple
		// transform property setter.
		for (int i = 0; i < 1000000; ++i) {
			g.transform.localPosition = new Vector3();
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("p: "+diff+" ms");

		ms = System.Environment.TickCount;
		// Each of the 400 passes builds a new object with a collider, a renderer and a rigidbody;
		// Destroy only schedules removal.
		for (int i = 0; i < 400; ++i) {
			g = new GameObject ();
			SphereCollider col = g.AddComponent< SphereCollider >();
			MeshRenderer ren = g.AddComponent< MeshRenderer >();
			Rigidbody rig = g.AddComponent< Rigidbody >();

			col.enabled = true;
			ren.enabled = true;
			rig.WakeUp();

			GameObject.Destroy(g);
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("add: "+diff+" ms");
	}
	public void instantiateTest(){
		int ms = 0;
		int diff = 0;
		GameObject obj = (GameObject)Resources.Load ("server/BulletOrigin");
		GameObject g = new GameObject("test");
		List<GameObject> list = new List<GameObject>{g};

		ms = System.Environment.TickCount;
		for (int i =0;i < 1000;i+=1) {
			// The list holds only g, so on each pass obj2 is g itself.
			GameObject obj2 = list[0];
			obj2.transform.parent = g.transform;
			obj2.SetActive(false);
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("instance g : "+diff+" ms");
		obj.SetActive (true);

		ms = System.Environment.TickCount;
		diff = System.Environment.TickCount - ms;
		Debug.Log("instance p : "+diff+" ms");
	}

	public void componentTest()
	{
		int ms = 0;
		int diff = 0;

		ms = System.Environment.TickCount;
		for (int i =0;i < 10000000;i+=1) {
			Transform tans = transform;
			// Vector2.one converts implicitly to Vector3 (1, 1, 0). The loop sets the scale
			// through the cached transform property, while the next loop fetches it with
			// GetComponent.
			tans.localScale = Vector2.one;
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log(".transform: "+diff+" ms");
		
		ms = System.Environment.TickCount;
		for (int i =0;i < 10000000;i+=1) {
			Transform tans = GetComponent<Transform>();
			tans.localScale = Vector2.one;
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("get<transform>: "+diff+" ms");
	}

	/// <summary>
	/// Three loops of 10,000,000 copies each, one per state type. Each pass copies the previous
	/// state and then changes one byte.
	/// </summary>
	private void StackHeapTest() {
		int ms = 0;
		int diff = 0;

		ms = System.Environment.TickCount;
		// prev is not reset between the loops, so each later loop carries on the sequence from
		// where the one before it stopped.
		int prev = 0;
		StateC src = new StateC();
		for (int i = 0; i < 10000000; i++)
		{
			var nowState = new StateC(src);
			// Starting from prev = 0: next = 1627, and 1627 & 0xf = 11, so cell 0 becomes cell 11
			// + 1. The next prev is 1627*12 % 1637 = 1517.
			var next = (prev * 11 + 1627) % 1637;
			nowState[prev & 0xf] = (byte)(nowState[next & 0xf] + 1);
			prev = next;
			src = nowState;
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("stack or heap class: "+diff+" ms");
		
		ms = System.Environment.TickCount;
		StateS src2 = new StateS ();
		// A default StateS holds a null array, so Init must run before any indexing.
		src2.Init ();
		for (int i = 0; i < 10000000; i++)
		{
			var nowState = new StateS();
			nowState.Init(src2);
			var next = (prev * 11 + 1627) % 1637;
			nowState[prev & 0xf] = (byte)(nowState[next & 0xf] + 1);
			prev = next;
			src2 = nowState;
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("stack or heap struct: "+diff+" ms");
		
		ms = System.Environment.TickCount;
		StateSB src3 = new StateSB ();
		for (int i = 0; i < 10000000; i++)
		{
			var nowState = new StateSB (src3);
			var next = (prev * 11 + 1627) % 1637;
			nowState[prev & 0xf] = (byte)(nowState[next & 0xf] + 1);
			prev = next;
			src3 = nowState;
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("stack or heap struct byte: "+diff+" ms");
		
		Debug.Log ("end : " + System.Environment.TickCount);
	}

	/// <summary>
	/// Calls the same empty getTest in five ways: directly on this object, through a held TestClass
	/// reference, after a GetComponent on every pass, and by name with SendMessage. The fifth loop
	/// times a string comparison.
	/// </summary>
	private void CallTest(){
		Object src = Resources.Load ("chr/xaxa");
		GameObject myo = (GameObject)Object.Instantiate(src);
		TestClass test = myo.AddComponent<TestClass>();
		
		int roop = 1000000;
		int ms = 0;
		int diff = 0;
		
		ms = System.Environment.TickCount;
		for (int i = 0; i < roop; ++i) {
			getTest();
		}
		diff = System.Environment.TickCount - ms;
		Debug.Log("time local: "+diff+" ms");
		
		
		ms = System.Environment.TickCount;
		for (int i = 0; i < roop; ++i) {
			test.getTest();
		}
		diff = System.Environment.TickCount - ms;
		if (diff < 0)
			diff += 1000;
		Debug.Log("time ref local -> local: "+diff+" ms");
		
		ms = System.Environment.TickCount;
		for (int i = 0; i < roop; ++i) {
			TestClass test2 = myo.GetComponent<TestClass>();
			test2.getTest();
		}
		diff = System.Environment.TickCount - ms;
		if (diff < 0)
			diff += 1000;
		Debug.Log("time getcom -> local: "+diff+" ms");
		
		ms = System.Environment.TickCount;
		for (int i = 0; i < roop; ++i) {
			// SendMessage finds getTest by name on every MonoBehaviour of myo, so it reaches the
			// TestClass added above.
			myo.SendMessage("getTest");
		}
		diff = System.Environment.TickCount - ms;
		if (diff < 0)
			diff += 1000;
		Debug.Log("time sendmessage: "+diff+" ms");

		ms = System.Environment.TickCount;
		// text is "1" and text2 is "test,2", so Equals is false on every pass.
		string text = ""+1;
		string text2 = "test"+","+2;
		for (int i = 0; i < roop; ++i) {
			if (text.Equals(text2))
				continue;
		}
		diff = System.Environment.TickCount - ms;
		if (diff < 0)
			diff += 1000;
		Debug.Log("time string: "+diff+" ms");
	}

	public void getTest()
	{
	}

	/// <summary>
	/// GetComponent(Type) returns a Component, and the as cast gives null when no component on the
	/// object implements I. The class constraint is what allows an interface type to be used with
	/// as.
	/// </summary>
	public I GetInterfaceComponent<I>() where I : class
	{
		return GetComponent(typeof(I)) as I;
	}


	/////////////////struct test class//////////////////
	public class StateC
	{
		private byte[] cells = new byte[0x10];
		
		public StateC()
		{
		}
		
		/// <summary>
		/// Copies the 16 bytes into the new instance's own array, so writes to the copy leave src
		/// unchanged.
		/// </summary>
		public StateC(StateC src)
		{
			src.cells.CopyTo(cells, 0);
		}
		
		public byte this[int i]
		{
			get	{ return cells[i]; }
			set { cells[i] = value; }
		}
	}
	public struct StateS
	{
		private byte[] cells;
		
		public void Init()
		{
			cells = new byte[0x10];
		}
		
		public void Init(StateS src)
		{
			// Allocating a fresh array keeps the copy from sharing src's array. Plain struct
			// assignment would copy only the reference.
			cells = new byte[0x10];
			src.cells.CopyTo(cells, 0);
		}
		
		public byte this[int i]
		{
			get	{ return cells[i]; }
			set { cells[i] = value; }
		}
	}
	
	/// <summary>
	/// Holds 16 bytes in four uints, four bytes to each uint, so copying a state moves four fields
	/// and allocates nothing.
	/// </summary>
	public struct StateSB
	{
		private uint cells0;
		private uint cells1;
		private uint cells2;
		private uint cells3;
		
		public StateSB(StateSB state)
		{
			cells0 = state.cells0;
			cells1 = state.cells1;
			cells2 = state.cells2;
			cells3 = state.cells3;
		}
		public byte this[int i]
		{
			get
			{
				// For i = 6: shift = (6 & 3) * 8 = 16, and 6 >> 2 = 1, so the byte is read from
				// bits 16–23 of cells1.
				int shift = (i & 0x3) * 8;
				switch (i >> 2)
				{
				case 0: return (byte)((cells0 >> shift) & 0xFF);
				case 1: return (byte)((cells1 >> shift) & 0xFF);
				case 2: return (byte)((cells2 >> shift) & 0xFF);
				default: return (byte)((cells3 >> shift) & 0xFF);
				}
			}
			set
			{
				int shift = (i & 0x3) * 8;
				// For i = 6 and value 0xAB: mask = 0xFF00FFFF clears bits 16–23, and val =
				// 0x00AB0000 is ORed into cells1.
				uint mask = ~(0xFFU << shift);
				uint val = ((uint)value & 0xFFU) << shift;
				switch (i >> 2)
				{
				case 0: cells0 = (cells0 & mask) | val; break;
				case 1: cells1 = (cells1 & mask) | val; break;
				case 2: cells2 = (cells2 & mask) | val; break;
				case 3: cells3 = (cells3 & mask) | val; break;
				}
			}
		}
	}
}
/// <summary>
/// An empty component that gives the call, AddComponent and SendMessage benchmarks a target.
/// </summary>
class TestClass : MonoBehaviour {
	
	public TestClass(){
	}
	public void getTest()
	{
	}
}
public static class CSTransform{
	/// <summary>
	/// Builds a new world position with the given x and the current y and z, then assigns the whole
	/// vector, because Transform.position returns a copy and its fields cannot be set in place.
	/// </summary>
	public static void SetX (this Transform transform, float x) {
		Vector3 v = new Vector3(x, transform.position.y, transform.position.z);
		transform.position = v;
	}
}
