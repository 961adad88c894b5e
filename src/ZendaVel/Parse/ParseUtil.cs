/*
 * Converts delimited text into numbers and Unity vector types, returning false when any piece
 * fails to parse. The array methods size their result to the number of pieces present, capped by
 * an optional length, and they parse every piece even after a failure. The Vector3 and Quaternion
 * methods fill only the components the string supplies and leave the rest of the ref value
 * unchanged.
 */
using System.Xml.XPath;
using UnityEngine;
using System;
namespace ZendaVel.Parse
{
    class ParseUtil
    {
        /// <summary>
        ///区切られた文字列をint配列にして渡す。arrayは固定化する
        /// </summary>
        public static bool TryParseIntsBySplit(string src, ref int[] result,
         int length = -1, char separator = ',')
        {
            string[] split = src.Split(separator);
            // Example: "4,5,6" with length 2 gives [4,5]; with length 5 there are only three
            // pieces, so the array holds 3 values.
            if (length < 0 || split.Length < length)
            {
                length = split.Length;
            }

            bool sucess = true;
            //必要な数だけ生成
            result = new int[length];

            // A failed piece stores 0 in its slot, and &= does not short-circuit, so later pieces
            // are still parsed: "1,x,3" yields [1,0,3] and false.
            for (int i = 0; i < length; i++)
            {
                //一つでも偽が入ればすべて偽
                sucess &= int.TryParse(split[i], out result[i]);
            }

            return sucess;
        }

        /// <summary>
        ///区切られた文字列をfloat配列にして返す。arrayは固定化する
        /// </summary>
        public static bool TryParseFloatsBySplit(string src, ref float[] result, int length = -1, char separator = ',')
        {
            string[] split = src.Split(separator);

            if (length < 0 || split.Length < length)
            {
                length = split.Length;
            }

            bool success = true;

            result = new float[length];

            // float.TryParse uses the current culture, so the decimal mark of the pieces must
            // match it.
            for (int i = 0; i < length; i++)
            {
                success &= float.TryParse(split[i], out result[i]);
            }

            return success;
        }

        public static bool TryParseVector3(string src, ref Vector3 result, char separator = ',')
        {
            // An empty src splits into one empty piece, so x becomes 0 and the result is false;
            // pieces after the third are ignored.
            string[] values = src.Split(separator);
            bool sucess = true;
            if (values.Length > 0)
            {
                sucess &= float.TryParse(values[0], out result.x);
            }
            if (values.Length > 1)
            {
                sucess &= float.TryParse(values[1], out result.y);
            }
            if (values.Length > 2)
            {
                sucess &= float.TryParse(values[2], out result.z);
            }
            return sucess;
        }

        /// <summary>
        /// Components are read in x, y, z, w order, so a three-value string leaves w as it was,
        /// e.g. 1 for an identity input.
        /// </summary>
        public static bool TryParseQuaternion(string src, ref Quaternion result, char separator = ',')
        {
            string[] values = src.Split(separator);
            bool sucess = true;
            if (values.Length > 0)
            {
                sucess &= float.TryParse(values[0], out result.x);
            }
            if (values.Length > 1)
            {
                sucess &= float.TryParse(values[1], out result.y);
            }
            if (values.Length > 2)
            {
                sucess &= float.TryParse(values[2], out result.z);
            }
            if (values.Length > 3)
            {
                sucess &= float.TryParse(values[3], out result.w);
            }
            return sucess;
        }
    }
}
