/*
 * Loads layout resources and caches the results: SetLayout reads a manifest whose css and html
 * sections list resource paths, SetCSS stores each parsed rule by selector, and SetHTML stores
 * each built LayoutItem tree by its path. Styles are looked up while a tree is built, so CSS must
 * be loaded before the HTML that uses it.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Xml;

using ZendaVel.Parse;

namespace ZendaVel.Layout{
    internal static class LayoutManager{
		public static bool DynamicPercnet = true;
        /// <summary>
        /// Computed once from the screen size with integer division: 1281 by 720 gives (640, 360).
        /// </summary>
        public static Vector2 Center = new Vector2( Screen.width / 2, Screen.height / 2 );
		// 읽은 css (selector - style) 와 html (path - layout)
		public static Dictionary<string, StyleItem> Styles = new Dictionary<string, StyleItem>();
		public static Dictionary<string, LayoutItem> Layouts = new Dictionary<string, LayoutItem>();
	    public static void SetLayout( string path ){
			TextAsset thisLayout = Resources.Load( path ) as TextAsset;
			XmlDocument thisLayoutDoc = new XmlDocument();
			thisLayoutDoc.LoadXml( thisLayout.text );
			// Only top-level css and html elements are handled; each of their children holds one
			// resource path as text.
			XmlNodeList node = thisLayoutDoc.DocumentElement.ChildNodes;
			for( int i=0, len = node.Count; i < len; ++i ){
				XmlNode baseNode = node[i];
				XmlNodeList loadDetailList = baseNode.ChildNodes;
			
				switch( baseNode.LocalName ){
				case "css":
					for( int j = 0, len2 = loadDetailList.Count; j < len2; ++j ){
						XmlNode loadStyle = loadDetailList[ j ];
						SetCSS( loadStyle.InnerText );
					}
					break;
				case "html":
					for( int j = 0, len2 = loadDetailList.Count; j < len2; ++j ){
						XmlNode loadStyle = loadDetailList[ j ];
						SetHTML( loadStyle.InnerText );
					}
					break;
				}
			}
	    }
		
		public static void SetCSS( string path ){
			TextAsset thisStyle = Resources.Load( path ) as TextAsset;
			// Creating the document with StyleItem's name table also fills the property converters
			// that each new StyleItem(rule) relies on; a repeated selector replaces the earlier
			// rule.
			XmlDocument layoutsDoc = new XmlDocument( StyleItem.GetStyleTable() );
			layoutsDoc.AppendChild( layoutsDoc.CreateElement( "css" ) );
			// css 적용 우선
			XmlParser.XmlFromCSS( layoutsDoc, thisStyle.text );
			foreach( XmlNode rule in layoutsDoc.DocumentElement.ChildNodes ){
				Styles[ rule.LocalName ] = new StyleItem( rule );
			}
		}
		
		public static void SetHTML( string path ){
			// img - image layoutItem
			TextAsset thisHTML = Resources.Load( path ) as TextAsset;

			XmlDocument htmlDoc = new XmlDocument( LayoutItem.GetStyleTable() );
			htmlDoc.LoadXml( thisHTML.text );
			Layouts[ path ] = LayoutItem.GetLayoutFromHTML( htmlDoc );
		}
		
		// selector 의 style, 없으면 기본 (Static)
		public static StyleItem GetStyle( string selector ){
			StyleItem style;
			return Styles.TryGetValue( selector, out style ) ? style : new StyleItem();
		}
		
		private static Dictionary<string, int> hw;
	}
}
