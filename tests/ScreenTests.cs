/*
 * Builds small screen hierarchies from bare nodes and drives them with clicks, drag messages and
 * single frames. It covers a help screen stepping between pages, a scroll list laying out rows
 * with one tick per page, and a background scaled to the camera and moved by dragging. Each test
 * runs a frame after building so that the components start before they are checked.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The small parts that screens are made of: paged screens, scrolling lists, backgrounds.</summary>
public class ScreenTests : EngineTest
{
	static GameObject Node(string name, Transform parent, params Type[] components)
	{
		return Example.Scenes.Node(name, parent, components);
	}

	/// <summary>
	/// GameObject.Find returns only active objects, so a page that has been switched off reads as
	/// absent.
	/// </summary>
	static bool Active(string path)
	{
		return GameObject.Find(path) != null;
	}

	[Fact]
	public void HelpPagesStepByTheirArrowsJumpByATabAndClose()
	{
		var help = Node("Help", null, typeof(PMHelpScreen));
		// The pages are made out of name order with only Page1 on. The clicks below step Page1,
		// Page2, Page3, so the stepping follows the page names rather than the order of the
		// children.
		foreach (var page in new[] { "Page3", "Page1", "Page2" })
			Node(page, help.transform, typeof(PMScreenContainer)).SetActive(page == "Page1");
		var back = Node("Back", help.transform, typeof(UIImageButton), typeof(ToggleScreen)).GetComponent<UIImageButton>();
		back.GetComponent<ToggleScreen>().direction = -1;
		var next = Node("Next", help.transform, typeof(UIImageButton), typeof(ToggleScreen)).GetComponent<UIImageButton>();
		next.GetComponent<ToggleScreen>().direction = 1;
		var tab = Node("Paytable", help.transform, typeof(SetState)).GetComponent<SetState>();
		tab.targets.Add(new SetState.StatePair { target = help.transform.Find("Page1").gameObject, newState = false });
		// This pair has no target; the tab click below still switches Page1 off and Page3 on past
		// it.
		tab.targets.Add(new SetState.StatePair());
		tab.targets.Add(new SetState.StatePair { target = help.transform.Find("Page3").gameObject, newState = true });
		Node("Close", help.transform, typeof(CloseCurrentDialog));
		EngineLoop.Frame();

		// On the first page the back arrow is inactive, and on the last page the next arrow is.
		Assert.True(back.IsInactive);
		Assert.False(next.IsInactive);

		Example.Program.Click("Help/Next");
		Assert.True(Active("Help/Page2"));
		Assert.False(Active("Help/Page1"));
		Assert.False(back.IsInactive);

		Example.Program.Click("Help/Next");
		Assert.True(Active("Help/Page3"));
		Assert.True(next.IsInactive);

		Example.Program.Click("Help/Back");
		Example.Program.Click("Help/Back");
		Assert.True(Active("Help/Page1"));

		Example.Program.Click("Help/Paytable");
		Assert.True(Active("Help/Page3"));
		Assert.False(Active("Help/Page1"));

		Example.Program.Click("Help/Close");
		Assert.True(help == null);
	}

	[Fact]
	public void ListAddsItemsInItsGridShowsAPageTickEachAndSpringsToATappedOne()
	{
		var item = Node("Row", null, typeof(UISprite));
		item.transform.localScale = new Vector3(200, 100, 1);
		Node("Icon", item.transform, typeof(PMGridReposition));
		item.SetActive(false);

		var list = Node("List", null, typeof(PMScrollView)).GetComponent<PMScrollView>();
		list.normalItem = item;
		var panel = Node("Panel", list.transform, typeof(UIPanel), typeof(UIDraggablePanel));
		panel.GetComponent<UIPanel>().clipRange = new Vector4(0, 0, 500, 100);
		Node("Grid", panel.transform, typeof(UIGrid));
		var pages = Node("Pages", null);
		// Kept inactive until PMScrollviewPages has its container, as Unity holds back Awake and
		// OnEnable of components added to an inactive object.
		pages.SetActive(false);
		var tick = Node("tick", pages.transform, typeof(UIButtonMessage));
		tick.GetComponent<UIButtonMessage>().target = pages;
		tick.GetComponent<UIButtonMessage>().functionName = "OnClick";
		Node("On", tick.transform);
		Node("Off", tick.transform);
		Node("background", pages.transform, typeof(UISprite));
		pages.AddComponent<PMScrollviewPages>().container = panel.GetComponent<UIDraggablePanel>();
		pages.SetActive(true);
		EngineLoop.Frame();

		// The rows only go into their places when their icons start.
		for (int i = 0; i < 5; i++)
			list.AddItem(false, false).SetActive(true);
		EngineLoop.Frame();
		Assert.Equal(new[] { "Item1", "Item2", "Item3", "Item4", "Item5" }, panel.transform.Find("Grid").Cast<Transform>().Select(t => t.name));
		// Five rows of 200 make the grid 1000 wide, and the fifth row's x of 800 is four steps of
		// 200 from the first.
		Assert.Equal(800f, panel.transform.Find("Grid/Item5").localPosition.x);

		// 1000 wide in a page of 500: two ticks, the first lit.
		EngineLoop.Frame();
		Assert.True(Active("Pages/0/On"));
		Assert.True(Active("Pages/1/Off"));
		Example.Program.Click("Pages/1");
		// The spring is over once its SpringPanel is disabled; only then is the panel's position
		// final.
		Assert.True(EngineLoop.RunUntil(() => !panel.GetComponent<SpringPanel>().enabled, 200));
		Assert.Equal(-650f, panel.transform.localPosition.x, 1);
		EngineLoop.Frame();
		Assert.True(Active("Pages/1/On"));
		Assert.True(Active("Pages/0/Off"));

		// Stretching the screen leaves the list at its size.
		list.transform.SetParent(Node("Root", null).transform, false);
		EngineLoop.Frame();
		// The parent is doubled a frame after the list moves under it, and a lossyScale of one
		// shows that the list counters its parent's scale.
		list.transform.parent.localScale = new Vector3(2, 2, 1);
		EngineLoop.Frame();
		Assert.Equal(Vector3.one, list.transform.lossyScale);

		list.ClearList();
		Assert.Equal(0, panel.transform.Find("Grid").childCount);
	}

	[Fact]
	public void BackgroundFillsTheCameraAndSnapsToThePanelItIsDraggedTowards()
	{
		var camera = Node("Camera", null, typeof(Camera)).GetComponent<Camera>();
		var background = Node("Background", camera.transform, typeof(PMFullScreen));
		var scroll = Node("Scroll", null, typeof(ScrollBack)).GetComponent<ScrollBack>();
		scroll.backCamera = camera;
		scroll.leftPanels = 1;
		scroll.rightPanels = 1;
		EngineLoop.Frame();

		// The expected sizes take the screen as 1280 by 720: the background is 2 high and 2 × 1280
		// / 720, about 3.556, wide.
		Assert.Equal(2f * 1280 / 720, background.transform.localScale.x, 3);
		Assert.Equal(2f, background.transform.localScale.y, 3);

		// A drag of 150 pixels is past the threshold, so the release goes on to the next panel, as
		// far as the screen's width lets it.
		scroll.SendMessage("OnPress", true);
		scroll.SendMessage("OnDrag", new Vector2(-150, 0));
		EngineLoop.RunFrames(5);
		Assert.Equal(150f / 720, camera.transform.localPosition.x, 4);
		scroll.SendMessage("OnPress", false);
		// On release the target becomes scroll.aspect, and the camera then moves towards it over
		// the following frames.
		Assert.Equal(scroll.aspect, scroll.target, 4);
		EngineLoop.RunFrames(100);
		// The camera settles at 2.666666 − 1280 / 720, about 2.667 − 1.778 = 0.889.
		Assert.Equal(2.666666f - 1280f / 720, camera.transform.localPosition.x, 4);
	}
}
