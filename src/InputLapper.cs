/*
 * Gathers Unity mouse press and release events for buttons 0, 1 and 2 into static bitmasks and
 * answers queries against them. Bits accumulate until clearInputInfo zeroes them, which the
 * required InputLapperClear component does on each physics step.
 */
using UnityEngine;

// 入力系
[RequireComponent(typeof(InputLapperClear))]
class InputLapper : MonoBehaviour
{
    private static int mouseDown = 0;   // 0:left 1:right 2:center
	private static int mouseUp = 0;		// 0:left 1:right 2:center
	/// <summary>
	/// Set by whichever of FixedUpdate or Update polls first and reset at the end of Update, so
	/// extra physics steps in one frame do not poll again.
	/// </summary>
	private static bool gotInput = false;

	public static bool GetMouseButtonDown(int button)
	{
		// Button 1 gives flag 2; only bits 1, 2 and 4 are ever set, so any other button returns
		// false.
		int flag = 1 << button;
    	int ret = mouseDown & flag;
    	if (ret == flag)
    		return true;

    	return false;
	}

	public static bool GetMouseButtonUp(int button)
	{
		int flag = 1 << button;
    	int ret = mouseUp & flag;
    	if (ret == flag)
    		return true;

    	return false;
	}

	void Update()
	{
    	if (!gotInput)
    	{
    		getInput();
    	}

    	gotInput = false;
	}

	void FixedUpdate()
	{
		if (!gotInput)
        {
    		getInput();
        }
	}

	private void getInput()
	{
    	gotInput = true;

        if (Input.GetMouseButtonDown(0))
        {
        	mouseDown |= 1;
        }

        if (Input.GetMouseButtonDown(1))
        {
        	mouseDown |= 2;
        }

        if (Input.GetMouseButtonDown(2))
        {
        	mouseDown |= 4;
        }

        if (Input.GetMouseButtonUp(0))
        {
        	mouseUp |= 1;
        }

        if (Input.GetMouseButtonUp(1))
        {
        	mouseUp |= 2;
        }

        if (Input.GetMouseButtonUp(2))
        {
        	mouseUp |= 4;
        }
	}

	internal static void clearInputInfo()
	{
		mouseDown = 0;
		mouseUp = 0;
	}

}
