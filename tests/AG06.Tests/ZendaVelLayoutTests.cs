/*
 * Builds layouts from stylesheet and HTML resources and checks the rects they place. It also
 * checks how CSS declarations and margin shorthand are read and logged, and how the UI root holds
 * its one UI camera and the LayoutObjects. Describe flattens a layout tree into image source and
 * rect, with each child in brackets, so one string compares a whole tree. The layout test sets the
 * screen to 800x480 and restores the old size in finally.
 */
using UnityEngine;
using Xunit;
using ZendaVel.Layout;

namespace AG06.Tests
{
	public class ZendaVelLayoutTests
	{
		static string Describe(LayoutItem item)
		{
			// The root has no image source, so its text starts with its rect.
			string text = item.imgSrc + item.Rect;
			foreach (LayoutItem child in item.children)
			{
				text += "[" + Describe(child) + "]";
			}
			return text;
		}

		[Fact]
		public void LayoutPlacesTheHtmlImagesByTheStylesheet()
		{
			int width = Screen.width, height = Screen.height;
			Screen.SetResolution(800, 480, true);
			try
			{
				// The centre from which centred boxes start.
				LayoutManager.Center = new Vector2(400, 240);
				string css = Given.Resource("tests/flow_style", ".css", "/* flow */\nimg{\n\tposition:relative;\n\tleft:5px;\n\twidth:50%;\n\theight:40px;\n}\n");
				string html = Given.Resource("tests/flow_page", ".html", "<html>\n<img src=\"title\">\n<img src=\"icon\"/>\n</img>\n<img src=\"bar\"/>\n</html>");
				// The layout file names the CSS and HTML files it pulls in.
				string layout = Given.Resource("tests/layout", ".xml", "<layout>\n<css><file>" + css + "</file></css>\n<html><file>" + html + "</file></html>\n</layout>");

				// Title is half of 800 wide and 5 px right of the root. Icon, inside title, is
				// half of 400 wide and 5 px right of title, at x 10. Bar comes after title, at y
				// 40.
				LayoutManager.SetLayout(layout);

				// relative boxes flow from the corner of their parent, half its width, moved 5px right
				Assert.Equal("(x:0.00, y:0.00, width:800.00, height:480.00)"
					+ "[title(x:5.00, y:0.00, width:400.00, height:40.00)[icon(x:10.00, y:0.00, width:200.00, height:40.00)]]"
					+ "[bar(x:405.00, y:40.00, width:400.00, height:40.00)]", Describe(LayoutManager.Layouts[html]));

				// centred boxes start at the centre of the screen, or of a parent that is not static
				LayoutManager.SetCSS(Given.Resource("tests/center_style", ".css", "img{position:Center;left:0px;top:0px;width:100px;height:40px;}"));
				// Box's corner sits on the screen centre (400, 240), and inner starts at box's
				// centre, (400 + 100/2, 240 + 40/2) = (450, 260).
				LayoutManager.SetHTML(Given.Resource("tests/center_page", ".html", "<html><img src=\"box\"><img src=\"inner\"/></img></html>"));
				Assert.Equal("(x:0.00, y:0.00, width:800.00, height:480.00)"
					+ "[box(x:400.00, y:240.00, width:100.00, height:40.00)[inner(x:450.00, y:260.00, width:100.00, height:40.00)]]",
					Describe(LayoutManager.Layouts["tests/center_page"]));
			}
			finally
			{
				Screen.SetResolution(width, height, true);
			}
		}

		[Fact]
		public void StyleItemReadsEachDeclarationAndLogsWhatItCannot()
		{
			// Each unreadable value or unknown property adds a log line, and reading goes on to
			// the next declaration.
			string log = Given.Log(() => LayoutManager.SetCSS(Given.Resource("tests/margin_style", ".css",
				"one{margin:3px;text_align:center;}\ntwo{margin:1px 2px;}\nthree{margin:1px 2px 3px;}\nfour{margin:1px 2px 3px 4px;}\nbad{position:floating;top:x;color:red;}")));
			string[] selectors = { "one", "two", "three", "four" };
			StyleItem[] styles = new StyleItem[4];
			for (int i = 0; i < 4; i++)
			{
				styles[i] = LayoutManager.Styles[selectors[i]];
			}

			Assert.Equal(TextAlign.Center, styles[0].Text_align);
			string[] margins = new string[4];
			for (int i = 0; i < 4; i++)
			{
				StyleItem s = styles[i];
				// Each margin is read as top, right, bottom and left, with 0 passed to getLength.
				margins[i] = s.Margin_top.getLength(0) + " " + s.Margin_right.getLength(0) + " " + s.Margin_bottom.getLength(0) + " " + s.Margin_left.getLength(0);
			}
			// One value sets all sides; two set vertical and horizontal; three set top, horizontal
			// and bottom; four go clockwise from top.
			Assert.Equal(new[] { "3 3 3 3", "1 2 1 2", "1 2 3 2", "1 2 3 4" }, margins);
			Assert.Equal("faied conver :: position - floating\nfaied conver :: top - x\nnone support type :: color\n", log);
		}

		[Fact]
		public void UiRootHoldsTheOneUiCameraAndTheLayoutObjects()
		{
			LayoutObject sprite = new GameObject("sprite").AddComponent<LayoutObject>();
			Transform root = LayoutController.UIRoot;
			UICamera main = LayoutController.GetUICamera();

			Assert.Equal("UI Object Root", root.name);
			Assert.Same(root, sprite.transform.parent);
			Assert.Same(root, main.transform.parent);
			// one pixel of the orthographic camera, and the screen centre in pixels and in world units
			float pixel = 2f * main.Camera.orthographicSize / Screen.height;
			Assert.Equal(pixel, LayoutController.LengthByPixel, 5);
			Assert.Equal(new Vector2(Screen.width / 2, Screen.height / 2), LayoutController.Center);
			// The zero point's y is half the screen height in world units.
			Assert.Equal(Screen.height / 2 * pixel, LayoutController.ScreenZeroPoint.y, 3);

			// another UI camera hands its children to the UI root and goes
			GameObject other = new GameObject("other camera");
			Transform panel = new GameObject("panel").transform;
			panel.parent = other.transform;
			other.AddComponent<UICamera>();
			// One step lets the new camera run its start-up.
			Engine.Step();
			Assert.Same(main, LayoutController.GetUICamera(other.GetComponent<UICamera>()));
			// The other camera's child now hangs under the UI root.
			Assert.Same(root, panel.parent);
			// Unity's == reports a destroyed object as null.
			Assert.True(other == null);
			Object.Destroy(sprite.gameObject);
			Object.Destroy(panel.gameObject);
		}
	}
}
