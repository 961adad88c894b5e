/*
 * Maps string keys to fixed pixel rectangles in one texture, filled once by the static
 * constructor. getRect returns a copy of an entry, optionally shifted. getStartPoint and
 * getEndPoint turn an entry into texture coordinates for a given texture size, flipping Y from a
 * top origin to a bottom one. An unknown key logs an error and returns zero instead of throwing.
 */
using System.Collections.Generic;
using UnityEngine;
namespace VALRAVIO
{
	internal static class SpritePoint
	{
		private static Dictionary<string,Rect> point;
		/// <summary>
		/// Dictionary.Add throws on a repeated key, so each key may appear only once.
		/// </summary>
		static SpritePoint(){
			
			//dynamic_texture_1024_1024_4444
			point = new Dictionary<string, Rect>();
			point.Add("1",new Rect(-4,0,20,25));
			point.Add("2",new Rect(21,0,20,25));
			point.Add("3",new Rect(47,0,20,25));
			point.Add("4",new Rect(72,0,20,25));
			point.Add("5",new Rect(96,0,20,25));
			point.Add("6",new Rect(121,0,20,25));
			point.Add("7",new Rect(146,0,20,25));
			point.Add("8",new Rect(171,0,20,25));
			point.Add("9",new Rect(195,0,20,25));
			point.Add("0",new Rect(222,0,20,25));
			point.Add("-",new Rect(246,0,20,25));

			point.Add("button",new Rect(0,100,138,50));
			point.Add("frame",new Rect(149,49,102,82));
			point.Add("selectframe",new Rect(266,48,153,68));
			point.Add("color",new Rect(278,3,19,19));
			point.Add("arrow",new Rect(327,4,55,33));
			
			point.Add("h",new Rect(0,164,20,23)); //hiscore :
			point.Add("l",new Rect(19,164,16,23));
			point.Add("m",new Rect(34,164,22,23));
			point.Add("b",new Rect(56,164,16,23));
			point.Add("w",new Rect(72,164,25,23));
			point.Add("s",new Rect(97,164,17,23));
			point.Add("network",new Rect(0,50,105,23));
			
		}
		// key + (0,29,73,45,1) -> x*width, (height-(y+h+1))*height,  w*width, h*height
		public static Vector2 getStartPoint(string key,Rect texSize){
			return getStartPoint(key,texSize,Vector2.zero);
		}
		/// <summary>
		/// U is measured from the left and V from the bottom of the entry. E.g. y 10 and height 20
		/// in a 100-high texture give v = (100-30)/100 = 0.7.
		/// </summary>
		public static Vector2 getStartPoint(string key, Rect texSize, Vector2 offset){
			if(!point.ContainsKey(key)){
				Debug.LogError(key+" is not found [tex point]");
				return Vector2.zero;
			}
			Rect old = point[key];
			return new Vector2(((old.x+offset.x) / texSize.width), (texSize.height - (old.y+old.height+offset.y)) / texSize.height);
		}
		/// <summary>
		/// Returns the entry's size as a fraction of the texture, not a corner position.
		/// </summary>
		public static Vector2 getEndPoint(string key,Rect texSize){
			if(!point.ContainsKey(key)){
				Debug.LogError(key+" is not found [tex point]");
				return Vector2.zero;
			}
			Rect old = point[key];
			return new Vector2(old.width  / texSize.width, old.height / texSize.height);
		}
		
		/// <summary>
		/// Any key goes through ToString, so the int 3 looks up "3".
		/// </summary>
		public static Rect getRect(object key){
			return getRect(key.ToString(),Vector2.zero);
		}
		public static Rect getRect(string key, Vector2 offset){
			if(!point.ContainsKey(key)){
				Debug.LogError(key+" is not found [tex point]");
				return new Rect(0,0,0,0);
			}
			Rect old = point[key];
			return new Rect(old.x + offset.x, old.y + offset.y,old.width,old.height);
		}
	}
}
