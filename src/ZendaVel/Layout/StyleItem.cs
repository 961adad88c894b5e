/*
 * Turns one CSS rule, given as an XML element whose children are property elements, into position,
 * offsets, size, margins and text alignment. GetStyleTable must run first to build the name table
 * and the map from property name to converter. The rule constructor points the static
 * currentConvert at the new instance and each converter writes into it, so only one rule can be
 * parsed at a time. Unknown properties and unparsable values are logged and leave their field at
 * its default.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

using dict_init_type = System.Collections.Generic.Dictionary<object, System.Func<string, bool>>;
namespace ZendaVel.Layout{
    internal class StyleItem{
		public Position Position;
		public Length Top;
		public Length Left;
		public Length Width;
		public Length Height;
		public Length Margin_top;
		public Length Margin_right;
		public Length Margin_bottom;
		public Length Margin_left;
		public TextAlign Text_align;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ZendaVel.Layout.StyleItem"/> class.
		/// </summary>
		/// <param name="value">Value.</param>
		public StyleItem( XmlNode value ){
			// Must be set before the loop, since every converter writes through currentConvert.
			currentConvert = this;
			XmlNodeList styleList = value.ChildNodes;
			for( int i=0, len = styleList.Count; i < len; ++i ){
				XmlNode child = styleList[i];
				if( styleConvert.ContainsKey(child.LocalName) ){
					bool result = styleConvert[child.LocalName]( child.InnerText );
					if( !result ){
						Debug.Log("faied conver :: " + child.LocalName + " - " + child.InnerText );
					}
				}
				else{
					Debug.Log("none support type :: " + child.LocalName );
				}
			}
		}
		
		public StyleItem(){
		}
		
		/// <summary>
		/// Every field is a value type, so the copy shares no state with the source.
		/// </summary>
		public StyleItem( StyleItem style ){
			this.Position = style.Position;
			this.Top = style.Top;
			this.Left = style.Left;
			this.Width = style.Width;
			this.Height = style.Height;
			this.Margin_top = style.Margin_top;
			this.Margin_right = style.Margin_right;
			this.Margin_bottom = style.Margin_bottom;
			this.Margin_left = style.Margin_left;
			this.Text_align = style.Text_align;
		}
		
		public void Clean(){
			
		}
		
		// default unit px
		private static bool convertLength( string value, ref Length set ){
			int unitIndex = value.IndexOf('p');
			bool isPixcel = false;
			if( unitIndex > 0 ){
				isPixcel = true;
			}
			else{
				unitIndex = value.IndexOf('%');
				if( unitIndex > 0 ){
					isPixcel = false;
				}
				else{
					isPixcel = true;
					unitIndex = value.Length;
				}
			}
			
			value = value.Substring( 0, unitIndex );
			
			float setLength = 0;
			bool result = float.TryParse( value, out setLength );
			if( result ){
				if( isPixcel == false ){
					setLength = setLength / 100;
				}
				set.SetLength( setLength, isPixcel );
				return true;
			}
			
			return false;
		}
		
		private static bool convertPosition( string value ){
			try{
				// Matches enum names ignoring case; an unknown name throws, which becomes false
				// with Position unchanged.
				currentConvert.Position = (Position)System.Enum.Parse( typeof(Position), value, true );
			}
			catch{
				// not exist type
				return false;
			}
			
			return true;
		}
		private static bool convertTop( string value ){
			return convertLength( value, ref currentConvert.Top );
		}
		private static bool convertLeft( string value ){
			return convertLength( value, ref currentConvert.Left );
		}
		private static bool convertWidth( string value ){
			return convertLength( value, ref currentConvert.Width );
		}
		private static bool convertHeight( string value ){
			return convertLength( value, ref currentConvert.Height );
		}
		/// <summary>
		/// Follows the CSS shorthand: "10px 20px" sets top and bottom to 10 and right and left to
		/// 20, and "1 2 3" takes left from the second value. The non-short-circuit &amp;= runs all
		/// four even after a failure; consecutive spaces leave empty parts that fail to parse.
		/// </summary>
		private static bool convertMargin( string value ){
			string[] margin = value.Split(' ');
			bool result = true;
			result &= convertMarginTop( margin[0] );
			// 값이 4개보다 적으면 css 처럼: 오른쪽은 위, 아래는 위, 왼쪽은 오른쪽
			result &= convertMarginRight( margin[ margin.Length > 1 ? 1 : 0 ] );
			result &= convertMarginBottom( margin[ margin.Length > 2 ? 2 : 0 ] );
			result &= convertMarginLeft( margin[ margin.Length > 3 ? 3 : margin.Length > 1 ? 1 : 0 ] );
			
			return result;
		}
		private static bool convertMarginTop( string value ){
			return convertLength( value, ref currentConvert.Margin_top );
		}
		private static bool convertMarginRight( string value ){
			return convertLength( value, ref currentConvert.Margin_right );
		}
		private static bool convertMarginBottom( string value ){
			return convertLength( value, ref currentConvert.Margin_bottom );
		}
		private static bool convertMarginLeft( string value ){
			return convertLength( value, ref currentConvert.Margin_left );
		}
		private static bool convertTextAlign( string value ){
			try{
				currentConvert.Text_align = (TextAlign)System.Enum.Parse( typeof(TextAlign), value, true );
			}
			catch{
				// not exist type
				return false;
			}
			
			return true;
		}
		
		private static NameTable nameTable; // html required name table
		private static dict_init_type styleConvert;		// 상위 실행 시 convert brank init
		private static StyleItem currentConvert;
		// internal static base
		public static XmlNameTable GetStyleTable(){
			if( nameTable == null ){
				nameTable = new NameTable();
				
				styleConvert = new dict_init_type(); 
				// style
				object type = nameTable.Add("position");
				object type2 = nameTable.Add("top");
				object type3 = nameTable.Add("left");
				object type4 = nameTable.Add("width");
				object type5 = nameTable.Add("height");
				styleConvert.Add( type, convertPosition );
				styleConvert.Add( type2, convertTop );
				styleConvert.Add( type3, convertLeft );
				styleConvert.Add( type4, convertWidth );
				styleConvert.Add( type5, convertHeight );
				
				object type6 = nameTable.Add("margin");
				object type7 = nameTable.Add("margin_top");
				object type8 = nameTable.Add("margin_right");
				object type9 = nameTable.Add("margin_bottom");
				object type10 = nameTable.Add("margin_left");
				styleConvert.Add( type6, convertMargin );
				styleConvert.Add( type7, convertMarginTop );
				styleConvert.Add( type8, convertMarginRight );
				styleConvert.Add( type9, convertMarginBottom );
				styleConvert.Add( type10, convertMarginLeft );

				object type11 = nameTable.Add("text_align");
				styleConvert.Add( type11, convertTextAlign );
			}
			
			return nameTable;
		}
		
		public static void CleanTable(){
			
		}
		
		public static void CleanCSS(){
			
		}
	}
}
