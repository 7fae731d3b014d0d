/*
 * Debug menu with three screens chosen by currentState. The root screen shows generic tools,
 * buttons that lead to the other screens, and enable toggles for the serialized widgets. The
 * island selection screen lists the current course's islands and launches the chosen one through
 * StudentModuleProxy. The character screen finds the player, then shows the input-blocker state,
 * the popup list, the position and the UMA state. The Back buttons return to the root screen.
 */
using System.Collections.Generic;
using TORLAVAN.Islands;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using TORLAVAN.UMA;
using UView;
using TORLAVAN.View;
using UnityEngine;
using ZenFulcrum.v3.EmbeddedBrowser;

namespace utils
{
	public class GameDebugMenuService : DebugMenuBaseGUIService
	{
		private enum MenuStates
		{
			ROOT,
			SELECTION,
			CHARACTER
		}

		/// <summary>
		/// Each widget gets an Enable/Disable button on the root screen; while a widget is
		/// disabled, Unity stops calling its OnGUI.
		/// </summary>
		[SerializeField]
		private List<DebugWidget> widgets;

		private MenuStates currentState;

		private RCFLoader rcfLoader;

		private PlayerController playerController;

		protected override void DrawContent()
		{
			switch (currentState)
			{
			case MenuStates.ROOT:
				DrawRoot();
				break;
			case MenuStates.SELECTION:
				DrawSelection();
				break;
			case MenuStates.CHARACTER:
				DrawCharacterContent();
				break;
			}
		}

		/// <summary>
		/// Switches screen and draws the new one at once, in the same GUI pass and after the
		/// controls already drawn for the old screen.
		/// </summary>
		private void SetState(MenuStates state)
		{
			currentState = state;
			DrawContent();
		}

		private void DrawRoot()
		{
			DrawGenericContent();
			if (Button("Island Selection"))
			{
				SetState(MenuStates.SELECTION);
			}
			if (Button("Character Info"))
			{
				SetState(MenuStates.CHARACTER);
			}
			DrawOpenPageSpreadView();
			DrawDebugSiteContent();
			DrawOpenRCFWebConsole();
			GUILayout.BeginVertical();
			for (int i = 0; i < widgets.Count; i++)
			{
				DebugWidget debugWidget = widgets[i];
				// The label names the action the click will take: "Enable" while the widget is
				// disabled.
				if (Button(((!debugWidget.enabled) ? "Enable " : "Disable ") + debugWidget.label))
				{
					debugWidget.enabled = !debugWidget.enabled;
				}
			}
			GUILayout.EndVertical();
		}

		private void DrawGenericContent()
		{
			BeginCategory("Generic");
			if (Button("Clear PlayerPrefs", Color.yellow))
			{
				Debug.Log("* Debug GUI clears playerprefs!");
				// DeleteAll is followed by Save so the cleared prefs are written to disk right
				// away.
				PlayerPrefs.DeleteAll();
				PlayerPrefs.Save();
			}
			// Adds one label, at font size 25, with the name of each current child of the view
			// controller's viewParent.
			for (int i = 0; i < ViewControllerProxy.instance.GetViewController().viewParent.childCount; i++)
			{
				Transform child = ViewControllerProxy.instance.GetViewController().viewParent.GetChild(i);
				GUIStyle style = new GUIStyle
				{
					fontSize = 25
				};
				GUILayout.Label(child.name, style);
			}
			EndCategory();
		}

		private void DrawCharacterInformation()
		{
			// Until a player is cached, this shows a message and searches the scene; once one is
			// found, its details appear from the next draw.
			if (playerController == null)
			{
				CenteredLabel("No character found in scene");
				playerController = Object.FindFirstObjectByType<PlayerController>();
				return;
			}
			UMACharacterController componentInChildren = playerController.GetComponentInChildren<UMACharacterController>();
			CenteredLabel("Player found");
			CenteredLabel($"Input Blocked: {InputBlockerProxy.instance.HasActivePopups}");
			// Lists each object InputBlockerProxy reports as an active popup.
			List<object> popups = InputBlockerProxy.instance.Popups;
			for (int i = 0; i < popups.Count; i++)
			{
				CenteredLabel($"Object: {popups[i]}");
			}
			CenteredLabel($"Position: {playerController.transform.position}");
			CenteredLabel($"UMA State: {componentInChildren.state}");
		}

		private void DrawOpenPageSpreadView()
		{
			if (Button("Open Page Ref"))
			{
				// Builds a page reference with one spread whose image paths join ContentDataPath
				// to a fixed relative path, then opens it in the book spread overlay.
				PrintPageReference vo = new PrintPageReference(new List<int> { 1 }, "AB", new BookSpreadVO("1", "AB", new List<PageSpreadVO>
				{
					new PageSpreadVO("tag", "100", $"{ApplicationProxy.instance.ContentDataPath}\\rcf\\projects/tigernewedition_tlp_ab/1.0.31/bundles/pageSpreads/Level_5\\pages\\24_25.jpg", $"{ApplicationProxy.instance.ContentDataPath}\\rcf\\projects/tigernewedition_tlp_ab/1.0.31/bundles/pageSpreads/Level_5\\pages\\24_25.jpg", new List<int> { 1 })
				}));
				ViewControllerProxy.instance.GetViewController().OpenOverlay<OverlayBookSpreadView>(vo);
			}
		}

		private void DrawOpenRCFWebConsole()
		{
			if (Button("Open browser dev tools"))
			{
				Object.FindFirstObjectByType<Browser>().ShowDevTools();
			}
		}

		private void DrawDebugSiteContent()
		{
			// The label shows the value the click will set, not the current one.
			if (Button($"Set RCF Debug Site to: {!RCFLoader.DebugLoadDebugSite}"))
			{
				RCFLoader.DebugLoadDebugSite = !RCFLoader.DebugLoadDebugSite;
			}
			if (RCFLoader.DebugLoadDebugSite)
			{
				GUIStyle style = new GUIStyle(GUI.skin.textField)
				{
					fontSize = 25
				};
				// Shown only while the debug site is on; edits write straight into
				// RCFLoader.debugURL on each pass.
				RCFLoader.debugURL = GUILayout.TextField(RCFLoader.debugURL, style);
			}
		}

		private void DrawSelection()
		{
			CenteredLabel("Select an Island");
			// With no current course, a message replaces the island list.
			if (CourseProxy.instance.CurrentCourse != null)
			{
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.BeginVertical();
				foreach (IslandBundleVO allIsland in CourseProxy.instance.CurrentCourse.Manifest.AllIslands)
				{
					if (Button("Load '" + allIsland.name + "'"))
					{
						LaunchIsland(allIsland);
					}
				}
				GUILayout.EndVertical();
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				GUILayout.BeginVertical();
				GUILayout.Space(20f);
				GUILayout.EndVertical();
				GUILayout.BeginVertical();
				GUILayout.Space(20f);
				GUILayout.EndVertical();
				GUILayout.BeginVertical();
				GUILayout.Space(20f);
				GUILayout.EndVertical();
			}
			else
			{
				GUILayout.Space(20f);
				CenteredLabel("No Course selected.");
				GUILayout.Space(20f);
			}
			if (Button("Back"))
			{
				// Unlike SetState, this does not redraw, so the root screen first appears on the
				// next GUI pass.
				currentState = MenuStates.ROOT;
			}
			// Turns GUI.enabled back on for all controls drawn after this screen.
			GUI.enabled = true;
		}

		private void DrawCharacterContent()
		{
			DrawCharacterInformation();
			if (Button("Back"))
			{
				currentState = MenuStates.ROOT;
			}
		}

		/// <summary>
		/// Builds a UnitVO from the first unit's ID and lessons and the chosen island's id and
		/// name, attaches the course manifest, launches it without the immediate flag, then hides
		/// the menu. The course must have at least one unit.
		/// </summary>
		private void LaunchIsland(IslandBundleVO islandBundle)
		{
			ContentManifest manifest = CourseProxy.instance.CurrentCourse.Manifest;
			string unitID = CourseProxy.instance.CurrentCourse.Units[0].unitID;
			List<LessonVO> lessons = CourseProxy.instance.CurrentCourse.Units[0].lessons;
			UnitVO unitVO = new UnitVO(unitID, islandBundle.id, islandBundle.name, lessons, "test", "test");
			unitVO.SetManifest(manifest);
			StudentModuleProxy.instance.LaunchIsland(unitVO, isImmediate: false);
			IsVisible = false;
		}

		private void CenteredLabel(string text)
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			// Uses buttonStyle, so labels get the bold, centered, screen-scaled font used by the
			// buttons.
			GUILayout.Label(text, buttonStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
	}
}
