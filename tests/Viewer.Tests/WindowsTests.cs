/*
 * Drives a viewer scene through scripted input and checks the window UI against fixed numbers:
 * screen options, the two side bars around the middle frame, tooltips, docking a window, camera
 * zoom and pan, the generic list and two demo lists. Each test starts from a new Play, sends
 * commands such as click, drag, hover, mouse, scroll, key, call and wait through Run, then reads
 * state back through Session.Find by slash-separated scene paths. The expected numbers assume a
 * 1600 by 900 screen and side bars 220 wide.
 */
using System.Collections.Generic;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Viewer.Tests
{
    public class WindowsTests
    {
        /// <summary>
        /// Casts the found transform, so a path whose object has a plain Transform throws
        /// InvalidCastException.
        /// </summary>
        static RectTransform Rect(string path) => (RectTransform)Session.Find(path).transform;
        static T Get<T>(string path) => Session.Find(path).GetComponent<T>();
        /// <summary>
        /// A property, looked up again on each read, so it follows whatever object is named Main
        /// Camera at that moment.
        /// </summary>
        static Transform Camera => Session.Find("Main Camera").transform;

        [Fact]
        public void OptionsSetTheScreenHideShowAndQuit()
        {
            var play = new Play();
            // The side bar and tooltip arithmetic in later tests relies on this starting size.
            Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));
            play.Run("toggle Canvas/Options/FullScreen on");
            Assert.True(Screen.fullScreen);
            // Picking a resolution also leaves fullscreen, although it was toggled on just before.
            play.Run("click Canvas/Options/Resolution1920");
            Assert.Equal((1920, 1080, false), (Screen.width, Screen.height, Screen.fullScreen));
            // The previous resolution toggle is cleared, so only one resolution toggle stays on.
            Assert.False(Get<Toggle>("Canvas/Options/Resolution1600").isOn);
            play.Run("click Canvas/Options/Resolution1366");
            Assert.Equal((1366, 768), (Screen.width, Screen.height));
            Assert.False(Get<Toggle>("Canvas/Options/Resolution1920").isOn);

            play.Run("click Canvas/Options/Hide");
            Assert.False(Session.Find("Canvas/Options").activeSelf);
            play.Run("click Canvas/OptionsButton");
            Assert.True(Session.Find("Canvas/Options").activeSelf);
            // Quit is checked through Execute's own boolean result rather than through Run.
            Assert.False(play.Session.Execute("click Canvas/Options/Quit"));
        }

        [Fact]
        public void SideBarsResizeCollapseReopenAndReset()
        {
            var play = new Play();
            play.Run("hover Canvas/LeftSider/DragHandle");
            Assert.Equal("ResizeCursor", Cursor.current.name);
            // Dragging the handle 60 moves the frame's left edge and the bar's right edge from 220
            // to 280, and the resize cursor is cleared afterwards.
            play.Run("drag Canvas/LeftSider/DragHandle 60 0");
            Assert.Equal(280, Rect("Canvas/MidleFrame").offsetMin.x);
            Assert.Equal(280, Rect("Canvas/LeftSider").offsetMax.x);
            Assert.Null(Cursor.current);

            // At most the screen less the right bar and 600 of frame; below 200 the bar snaps shut.
            play.Run("drag Canvas/LeftSider/DragHandle 5000 0");
            // The 5000 drag would put the edge far off screen; it stops at 1600 - 220 - 600 = 780.
            Assert.Equal(1600 - 220 - 600, Rect("Canvas/MidleFrame").offsetMin.x);
            // The right bar drops from 220 to 120 wide, which is under 200, so it snaps shut: the
            // frame reaches the edge and the bar moves out by its full 220.
            play.Run("drag Canvas/RightSider/DragHandle 100 0");
            Assert.Equal(0, Rect("Canvas/MidleFrame").offsetMax.x);
            Assert.Equal(220, Rect("Canvas/RightSider").anchoredPosition.x);

            // Shuts the left bar: the frame edge goes to 0 and the bar moves left by its 220
            // width.
            play.Run("call Canvas/LeftSider/DragHandle SiderBarCtrl.ExpendLeftSiderBar");
            Assert.Equal(0, Rect("Canvas/MidleFrame").offsetMin.x);
            Assert.Equal(-220, Rect("Canvas/LeftSider").anchoredPosition.x);
            // Reset restores both bars to 220 and clears their shifts, whichever handle it is
            // called on.
            play.Run("call Canvas/RightSider/DragHandle SiderBarCtrl.ResetSiderBar");
            Assert.Equal(new Vector2(220, 0), Rect("Canvas/MidleFrame").offsetMin);
            Assert.Equal(new Vector2(-220, 0), Rect("Canvas/MidleFrame").offsetMax);
            Assert.Equal(Vector2.zero, Rect("Canvas/LeftSider").anchoredPosition);
            Assert.Equal(Vector2.zero, Rect("Canvas/RightSider").anchoredPosition);
        }

        [Fact]
        public void BarShutByDragReopensAsWideAsTheFrameLeavesIt()
        {
            var play = new Play();
            // A -90 drag leaves the left bar 130 wide, under 200, so it snaps shut, and the right
            // bar shuts as in the previous test.
            play.Run("drag Canvas/LeftSider/DragHandle -90 0", "drag Canvas/RightSider/DragHandle 100 0");
            Assert.Equal(-220, Rect("Canvas/LeftSider").anchoredPosition.x);
            // With both bars shut, a click on the shut left bar's handle opens it to 220.
            play.Run("click Canvas/LeftSider/DragHandle");
            Assert.Equal(220, Rect("Canvas/MidleFrame").offsetMin.x);
            Assert.Equal(220, Rect("Canvas/LeftSider").offsetMax.x);

            play.Run("call Canvas/LeftSider/DragHandle SiderBarCtrl.ResetSiderBar");
            // The reset also reopens the right bar, whose left edge is again 220 from the right.
            Assert.Equal(-220, Rect("Canvas/RightSider").offsetMin.x);
        }

        [Fact]
        public void PressOnAnOpenBarLeavesIt()
        {
            var play = new Play();
            play.Run("drag Canvas/LeftSider/DragHandle 100 0", "click Canvas/LeftSider/DragHandle");
            // The bar stays at 220 + 100 = 320; the click does not shut it.
            Assert.Equal(320, Rect("Canvas/MidleFrame").offsetMin.x);
        }

        [Fact]
        public void TooltipShowsBesideThePointerAndHides()
        {
            var play = new Play();
            var info = Session.Find("Canvas/InfoUtil");
            play.Run("mouse 300 200", "hover Canvas/OptionsButton");
            Assert.True(info.activeSelf);
            Assert.Equal("Options", info.GetComponentInChildren<Text>().text);
            // The box sits 16 right of and 16 above the pointer, (300, 200) becoming (316, 216),
            // and is read through Until, which must report the condition met.
            Assert.True(play.Until(() => info.transform.position == new Vector3(316, 216, 0)));

            // Near the top right corner it goes to the other side of the pointer.
            play.Run("mouse 1590 890", "hover Canvas/OptionsButton");
            // The size is read after hovering, since the shown text decides it.
            var size = ((RectTransform)info.transform).sizeDelta;
            // Expected x is the pointer plus 16, less the box width and another 16, so with width
            // w it is 1590 - w.
            Assert.True(play.Until(() => Mathf.Abs(info.transform.position.x - (1606 - size.x - 16)) < 0.01f));
            Assert.Equal(906 - size.y - 16, info.transform.position.y, 2);
            // A hover with no target hides the tooltip.
            play.Run("hover");
            Assert.False(info.activeSelf);
        }

        [Fact]
        public void LongTooltipIsCappedAt150WideAndGrowsTaller()
        {
            var play = new Play();
            // Sixty characters force the text wider than the 150 cap.
            Get<FloatUtil>("Canvas/OptionsButton").information = new string('x', 60);
            play.Run("hover Canvas/OptionsButton");
            var text = Get<Text>("Canvas/InfoUtil/Text");
            // Each side adds 10 to the text's preferred size.
            float width = text.preferredWidth + 10, height = text.preferredHeight + 10;
            Assert.True(width > 150);
            // Width is capped at 150 and height grows to keep the area; a 300 by 30 box would
            // become 150 by 60.
            Assert.Equal(new Vector2(150, width * height / 150), Rect("Canvas/InfoUtil").sizeDelta);
        }

        [Fact]
        public void WindowDocksToTheSideBarAndFloatsBackOnScreen()
        {
            var play = new Play();
            // Called on a window under Canvas, it moves the window into the right bar.
            play.Run("call Canvas/RightSider FloatWindow.FloatWindowOrToSidebar @Canvas/Options");
            Assert.Equal("RightSider", Session.Find("Options").transform.parent.name);
            Rect("Options").sizeDelta = new Vector2(300, 200);
            Rect("Options").position = new Vector3(1500, 400, 0);
            // Called on the docked window, it returns it to Canvas.
            play.Run("call Canvas/RightSider FloatWindow.FloatWindowOrToSidebar @Canvas/RightSider/Options");
            Assert.Equal("Canvas", Session.Find("Options").transform.parent.name);
            // At x 1500 a 300 wide window would pass 1600, so it is moved 316 (its width plus 16)
            // left, to 1184.
            Assert.Equal(new Vector3(1500 - 316, 400, 0), Rect("Canvas/Options").position);
        }

        [Fact]
        public void CameraZoomsWithinItsLimitsPansAndResets()
        {
            var play = new Play();
            var camera = Camera.GetComponent<UnityEngine.Camera>();
            play.Run("scroll 1.5");
            // From size 5, a scroll of 1.5 gives 3.5: each scroll unit takes one off the size.
            Assert.Equal(3.5f, camera.orthographicSize);
            play.Run("scroll 500");
            // Size is clamped to 0.1 below and 100 above.
            Assert.Equal(0.1f, camera.orthographicSize);
            play.Run("scroll -500");
            Assert.Equal(100, camera.orthographicSize);
            // 100 - 96 leaves size 4, a view 8 units high, which the pan below relies on.
            play.Run("scroll 96");

            // The grabbed point stays under the pointer: 200 px at 900 px for 8 units is 1.78.
            play.Run("mouse 800 450 down", "mouse 900 500", "mouse 1000 450");
            // The y returns to 0 because the pointer ends at its starting height of 450.
            Assert.Equal(-200 * 8 / 900f, Camera.position.x, 4);
            Assert.Equal(0, Camera.position.y, 4);
            // After release, pointer moves no longer pan.
            play.Run("mouse 1000 450 up", "mouse 100 100");
            Assert.Equal(-200 * 8 / 900f, Camera.position.x, 4);

            play.Run("call \"Main Camera\" CameraResetAction.Perform");
            // Reset restores position (0, 0, -10) and size 5.
            Assert.Equal(new Vector3(0, 0, -10), Camera.position);
            Assert.Equal(5, camera.orthographicSize);
        }

        [Fact]
        public void ListFillsTogglesAndSlidersFromDataAndStepsWithKeys()
        {
            var play = new Play();
            var list = Get<ListType2>("Canvas/GenericList");
            var picked = new List<string>();
            // DownArrow steps to the next row and UpArrow to the previous one.
            play.Run("call Canvas/GenericList ListType2.SetKey DownArrow UpArrow");
            // A fill still running gives way to the next one: the rows are the later list's only.
            list.PopulateData(new List<string> { "old.json" }, picked.Add);
            list.PopulateData(new List<string> { "a/idle.json", "walk.json", "run.json" }, picked.Add);
            play.Run("wait 0.1");
            var rows = Session.Find("Canvas/GenericList/Items/Content").transform;
            // Labels drop the folder and the .json ending, so a/idle.json shows as idle.
            Assert.Equal(new[] { "idle", "walk", "run" }, Labels(rows));

            play.Run("key DownArrow", "key DownArrow", "key DownArrow", "key UpArrow", "key UpArrow");
            // From the first row, Down picks walk, run, then wraps to idle; Up wraps back to run,
            // then walk. The callback gets the full data string, not the label.
            Assert.Equal(new[] { "walk.json", "run.json", "a/idle.json", "run.json", "walk.json" }, picked);
            // Only the current row has its first child active.
            Assert.Equal(new[] { false, true, false }, Highlights(rows));
            Assert.True(rows.GetChild(1).GetComponent<Toggle>().isOn);

            var set = new List<string>();
            list.PopulateSliderData(new List<string> { "old" }, (name, value) => set.Add($"{name} {value}"));
            list.PopulateSliderData(new List<string> { "hair", "face" }, (name, value) => set.Add($"{name} {value}"));
            // Setting the first slider to 0.25 reports hair 0.25 through the later callback; old
            // never reports.
            play.Run("wait 0.1", "slide Canvas/GenericList/Sliders/Content/Slider(Clone) 0.25");
            // Setting a slider by index reports through the same callback.
            list.SetSliderListItem(1, 0.75f);
            Assert.Equal(new[] { "hair", "face" }, Labels(Session.Find("Canvas/GenericList/Sliders/Content").transform));
            Assert.Equal(new[] { "hair 0.25", "face 0.75" }, set);
        }

        [Fact]
        public void ListKeysWaitWhileATextFieldHasThem()
        {
            var play = new Play();
            var list = Get<ListType2>("Canvas/GenericList");
            var picked = new List<string>();
            list.SetKey(KeyCode.DownArrow, KeyCode.UpArrow);
            list.PopulateData(new List<string> { "idle", "walk" }, picked.Add);
            play.Run("wait 0.1");
            GameManager.Game_Input.isInputFiledOcuppy = true;
            try { play.Run("key DownArrow"); }
            finally { GameManager.Game_Input.isInputFiledOcuppy = false; }
            Assert.Empty(picked);
            play.Run("key UpArrow");
            // Up picks walk, wrapping from the first row, which shows the earlier Down was not
            // applied; after a Down, Up would have picked idle.
            Assert.Equal(new[] { "walk" }, picked);
        }

        [Fact]
        public void DemoListsShowWholeRowsAndMakeTheirItemsOnce()
        {
            var play = new Play();
            var item = Scene.Node("Item", null);
            // The inactive template is only copied; its 20 by 30 size sets the row height used
            // below.
            item.SetActive(false);
            ((RectTransform)item.transform).sizeDelta = new Vector2(20, 30);

            // Four rows of 30 + 25 make a 220 high view: rows 0 to 3 and row 4 from 180 on.
            var bag = Scene.Node("Bag", null);
            Scene.Node("Content", Scene.Node("Viewport", bag.transform).transform);
            var panel = bag.AddComponent<BagPanel>();
            panel.itemPrefab = item;
            // The wait lets the panel fill its pool after being added.
            play.Run("wait 0.1");
            Assert.Equal(20, panel.showPoolItem.Count);

            var host = Scene.Node("View", null);
            host.SetActive(false);
            var view = host.AddComponent<VirtualizedScrollView>();
            (view.contentPanel, view.itemPrefab, view.totalItemCount, view.itemWidth)
                = ((RectTransform)Scene.Node("Content", host.transform).transform, item, 5, 50);
            // Enabling, disabling and enabling again must still leave only totalItemCount rows, 5,
            // under the content panel.
            host.SetActive(true);
            host.SetActive(false);
            host.SetActive(true);
            play.Run("wait 0.1");
            Assert.Equal(5, view.contentPanel.childCount);
        }

        /// <summary>
        /// Reads the first Text under each row, in child order.
        /// </summary>
        static string[] Labels(Transform rows)
        {
            var labels = new string[rows.childCount];
            for (int i = 0; i < labels.Length; i++) labels[i] = rows.GetChild(i).GetComponentInChildren<Text>().text;
            return labels;
        }

        /// <summary>
        /// A row counts as highlighted when its first child is active.
        /// </summary>
        static bool[] Highlights(Transform rows)
        {
            var on = new bool[rows.childCount];
            for (int i = 0; i < on.Length; i++) on[i] = rows.GetChild(i).GetChild(0).gameObject.activeSelf;
            return on;
        }
    }
}
