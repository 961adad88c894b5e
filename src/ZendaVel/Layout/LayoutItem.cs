/*
 * Builds a tree of screen rectangles from an HTML-like XML document. GetStyleTable must run before
 * building, because it fills the static name table and the handler maps for element names (img)
 * and attribute names (src). GetLayoutFromHTML starts from a screen-sized root, and
 * setChildLayoutItem walks each node's children; imgConvert creates a child item, sizes and places
 * it with setStyle using the style for its element name, applies attribute handlers, then
 * recurses. A parent's Next field carries where its following child starts.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

using dict_init_type = System.Collections.Generic.Dictionary
	<object, System.Func<System.Xml.XmlNode, UnityEngine.Vector2, ZendaVel.Layout.StyleItem,
		ZendaVel.Layout.LayoutItem, ZendaVel.Layout.LayoutItem>>;
using dict_css_convert = System.Collections.Generic.Dictionary<object, System.Func<string, ZendaVel.Layout.LayoutItem, ZendaVel.Layout.StyleItem, bool>>;

namespace ZendaVel.Layout{
    internal class LayoutItem {		
		public string imgSrc;
		public string atlasPath;
		public Rect UV;

		internal Rect Rect; // 최종 Position이 될 Rect
		internal List<LayoutItem> children = new List<LayoutItem>();
		private LayoutItem Parent;
		private StyleItem Style;	// 적용된 style
		private Vector2 Next;		// 다음 자식의 위치
		private LayoutItem(){
		}
        
		/// <summary>
		/// Adds a child.
		/// </summary>
		/// <param name="item">Item.</param>
		public LayoutItem AddChild( LayoutItem item ){
			if( item.Parent != null ){
				item.Parent.RemoveChild( item );
			}
			children.Add( item );
			item.Parent = this;
			
			return item;
		}
		/// <summary>
		/// Removes the item if it is listed and returns it either way; the item's Parent field is
		/// not changed here.
		/// </summary>
		public LayoutItem RemoveChild( LayoutItem item ){
			if( children.Contains(item) ){
				children.Remove( item );
			}
			
			return item;
		}
		public static LayoutItem GetLayoutFromHTML( XmlDocument xml ){
			LayoutItem root = new LayoutItem();
			// 최상위는 화면
			root.Rect = new Rect( 0, 0, Screen.width, Screen.height );
			root.Style = new StyleItem();
			setChildLayoutItem( xml.DocumentElement, root );
			
			return root;
		}
		/// <summary>
		/// Converts child nodes in document order, so each handler sees parent.Next as the previous
		/// sibling left it. Returns the item built from the first child node, null if that node has
		/// no handler, or parent when there are no child nodes; nodes without a handler, text
		/// included, are only logged.
		/// </summary>
		private static LayoutItem setChildLayoutItem( XmlNode parentNode, LayoutItem parent ){
			XmlNodeList childNodeList = parentNode.ChildNodes;
			if( childNodeList.Count < 1 ){
				return parent;
			}
			LayoutItem currentLayoutItem = null;
			for( int i=0, len = childNodeList.Count; i < len; ++i ){
				XmlNode childNode = childNodeList[i];
				if( layoutConvert.ContainsKey(childNode.LocalName) ){
					// layoutConvert[childNode.LocalName]: img-imgConvert
					LayoutItem setChild = layoutConvert[childNode.LocalName]( childNode, parent.Next, LayoutManager.GetStyle( childNode.LocalName ), parent );
					
					if( i == 0 ){
						currentLayoutItem = setChild;
					}
				}
				else{
					Debug.Log("none support type :: " + childNode.LocalName );
				}
			}
			
			return currentLayoutItem;
		}
		// HTML XML 내용을 어떻게 LayoutItem에 어떻게 적용할 지 결정
		private static void setAttribute( XmlNode thisInfo, LayoutItem layoutItem, StyleItem styleItem ){
			XmlAttributeCollection attrList = thisInfo.Attributes;
			for( int i=0, len = attrList.Count; i < len; ++i ){
				XmlAttribute attr = attrList[i];
				if( attrConvert.ContainsKey(attr.LocalName) ){
					bool isSuccess = attrConvert[attr.LocalName]( attr.InnerText, layoutItem, styleItem );
				}
				else{
					Debug.Log("none support type :: " + attr.LocalName );
				}
			}
		}
		
		/// <summary>
		/// box는 position이 top - left side 기점 > relative는 자신의 위치 기점
		/// </summary>
		/// <param name="item">Item.</param>
		private Vector2 setStyle( LayoutItem item, StyleItem currentStyle, Vector2 currentPosition, StyleItem parentStyle, Vector2 parentPosition){
			Rect.width = currentStyle.Width.getLength( Rect.width );
			Rect.height = currentStyle.Height.getLength( Rect.height );
			switch(currentStyle.Position){
			case Position.Relative:
				Rect.x = currentStyle.Left.getPosition( Rect.x, Rect.x );
				Rect.y = currentStyle.Top.getPosition( Rect.y, Rect.y );
				currentPosition.x += Rect.width;
				currentPosition.y += Rect.height;
				break;
			case Position.Static:
				currentPosition.x += Rect.width;
				currentPosition.y += Rect.height;
				break;
			case Position.Absolute:
				Vector2 relativeParent = Vector2.zero;
				// Absolute items measure from the parent's top-left, or from the screen origin
				// when the parent is static.
				if(  parentStyle.Position != Position.Static ){
					relativeParent = parentPosition;
				}
				
				Rect.x = currentStyle.Left.getPosition( currentPosition.x, relativeParent.x );
				Rect.y = currentStyle.Top.getPosition( currentPosition.y, relativeParent.y );
				break;
			case Position.Center:
				// Centered items measure from the screen center, or from the parent's rect center
				// when the parent is not static.
				Vector2 center = LayoutManager.Center;
				if(  parentStyle.Position != Position.Static ){
					center = item.Parent.Rect.center;
				}
				
				Rect.x = currentStyle.Left.getPosition( currentPosition.x, center.x );
				Rect.y = currentStyle.Top.getPosition( currentPosition.y, center.y );
				break;
			}
			return currentPosition;
		}
		
		// img_atlas convert
		private static LayoutItem imgConvert( XmlNode thisInfo, Vector2 position, StyleItem style, LayoutItem parent ){
			LayoutItem reuslt = new LayoutItem();
			parent.AddChild( reuslt );
			// 부모의 크기로 시작해서 style 적용
			reuslt.Style = style;
			reuslt.Rect = new Rect( position.x, position.y, parent.Rect.width, parent.Rect.height );
			parent.Next = reuslt.setStyle( reuslt, style, position, parent.Style, new Vector2( parent.Rect.x, parent.Rect.y ) );
			reuslt.Next = new Vector2( reuslt.Rect.x, reuslt.Rect.y );
			setAttribute( thisInfo, reuslt, style );
			setChildLayoutItem( thisInfo, reuslt );

			return reuslt;
		}
		/// <summary>
		/// Handler for src: stores the text as the image source and reports success.
		/// </summary>
		private static bool srcConvert( string value, LayoutItem layoutItem, StyleItem styleItem ){
			Assets.Script.ZendaVel.DevelopHelper.NOT_ACTUAL_LOADED("Sprite Manager");
			layoutItem.imgSrc = value;
			return true;
		}
		private static NameTable nameTable; // html required name table
		private static dict_init_type layoutConvert;		// 상위 실행 시 convert brank init
		private static dict_css_convert attrConvert;	// convert to css type etc style - width, height
		private static LayoutItem currentConvert;
		// internal static base
		public static XmlNameTable GetStyleTable(){
			if( nameTable == null ){
				nameTable = new NameTable();
				layoutConvert = new dict_init_type();
				attrConvert = new dict_css_convert();
				// html block
				object type = nameTable.Add("img");
				layoutConvert.Add( type, imgConvert );

				// css style block
				object type7 = nameTable.Add("src");
				attrConvert.Add( type7, srcConvert );
			}
			
			return nameTable;
		}
		public static void CleanTable(){
			
		}
		
		public static void CleanCSS(){
			
		}
	}
}
