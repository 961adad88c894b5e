/*
 * Extension method that sets a Transform's local z and keeps its local x and y.
 */
using UnityEngine;

namespace VALRAVIO.Lib
{
    public static class UnityUtil
    {
        /// <summary>
        /// トランスフォームのZ座標を設定
        /// </summary>
        /// <param name="t">対象のトランスフォーム</param>
        /// <param name="z">値</param>
        public static void SetLocalPostionZ(this Transform t, float z)
        {
            // localPosition returns a struct copy, so a new vector is assigned back.
            var pos = new Vector3(t.localPosition.x, t.localPosition.y, z);
            t.localPosition = pos;
        }

    }
}
