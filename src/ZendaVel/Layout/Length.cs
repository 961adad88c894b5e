/*
 * Holds a length value and its unit: left unset (the zero default) it hands back the caller's
 * value, in pixels the value itself, and as a percent a fraction of the given base, stored already
 * divided by 100.
 */
using UnityEngine;

namespace ZendaVel.Layout{
	internal struct Length{
		private const byte TYPE_NONE = 0;
		private const byte TYPE_PIXEL = 1;
		private const byte TYPE_PERCENT = 2;

		private float length;
		private byte type;

		public void SetLength( float length, bool px ){
			this.length = length;
			if( px ){
				type = TYPE_PIXEL;
			}
			else{
				type = TYPE_PERCENT;
			}
		}
		public float getLength(float oldLength) {
			switch( type ){
			default:
			case TYPE_NONE:
				// when length non init
				return oldLength;
			case TYPE_PIXEL:
				return length;
			case TYPE_PERCENT:
				// oldLength 의 비율 (setStyle 에서는 부모의 길이)
				return length * oldLength;
			}
		}
	    public float getPosition(float currentPosition) {
			return getLength( currentPosition );
	    }
		/// <summary>
		/// Pixel values are offsets from origin, e.g. origin 100 with 20px gives 120.
		/// </summary>
		public float getPosition( float currentPosition, float origin ){
			switch( type ){
			default:
			case TYPE_NONE:
				// when length non init
				return currentPosition;
			case TYPE_PIXEL:
				return origin + length;
			case TYPE_PERCENT:
				Assets.Script.ZendaVel.DevelopHelper.NOT_ACTUAL_LOADED("Percent Length");
				return length;
			}
		}
	}
}
