/*
 * Zeroes InputLapper's mouse bitmasks on every physics step through clearInputInfo.
 */
using UnityEngine;

// 入力系
class InputLapperClear : MonoBehaviour
{
	void FixedUpdate()
	{
		InputLapper.clearInputInfo();
	}
}
