// The start, standing in for the Unity player: it does Unity's part and no more. It builds the root
// objects of the first scene (SceneMain) that the code looks up, with `_ViewController` starting at
// ViewAppStart, starts the backend stand-in on 127.0.0.1 and runs the frame loop. Typed commands on
// standard input stand in for screen, mouse and keyboard:
//   show               prints the open views with their texts, buttons, toggles, sliders, input fields and pages' text
//   click NAME         presses a button or toggle, NAME or PARENT/NAME (or submits an open page's form through its button NAME)
//   type NAME TEXT     fills an input field and ends editing, or sets a slider to the number TEXT (or, with none of that name, a field of an open page's form)
//   tap NAME           taps the scene object NAME (its collider) where a camera of its scene shows it
//   console LINE       hands the line to the debug console, as typed into its input (e.g. ToggleUnlockActivities true)
//   drag NAME X1 Y1 X2 Y2  presses the mouse on NAME at screen point X1 Y1, moves it to X2 Y2 in a few frames, lets go
//   wait SECONDS       lets the frames run (for piped input)
//   page FUNCTION JSON the open page calls the function the code registered with it (e.g. Unity.call) with the JSON
//                      arguments (an array: its items); `show` lists the calls the code made into the page
//   quit               ends
// click and type wait up to ten seconds of frames for NAME to appear.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Player
{
    const float CommandTimeout = 10f;

    /// <summary>Scene name -> the root objects (name, components) that the code looks up in it.</summary>
    static readonly Dictionary<string, KeyValuePair<string, Type[]>[]> scenes = new Dictionary<string, KeyValuePair<string, Type[]>[]>
    {
        ["SceneMain"] = new[]
        {
            Root("_ViewController", typeof(UView.ViewController)),
            Root("EventSystem", typeof(EventSystem)),
            Root("Main Camera", typeof(Camera)),
            Root("UnityOverlay", typeof(UnityOverlay)),
            // Nothing looks this one up: the scene holds it, and no code opens it (ToggleVisibility is false).
            Root("DebugMenu", typeof(utils.GameDebugMenuService)),
            Root("UserAudio", typeof(InitializeUserAudioSetting)),
        },
        ["SceneUMA"] = new[]
        {
            Root("UMAGenerator", typeof(UMA.UMAGeneratorBase)),
            Root("UMASlots", typeof(TORLAVAN.UMA.UMASlotLibrary)),
            Root("UMAOverlays", typeof(TORLAVAN.UMA.UMAOverlayLibrary)),
        },
        ["SceneUnits"] = new[] { Root("CameraUnits", typeof(Camera)), Root("ContainerCamera") },
        ["SceneCharacterIntro"] = new[]
        {
            Root("FirstPlaySequence", typeof(Animation)), Root("FirstPlaySequence/Jet", typeof(BoxCollider), typeof(TORLAVAN.UMA.UMACharacterController)),
            Root("FirstPlaySequence/Masie", typeof(BoxCollider), typeof(TORLAVAN.UMA.UMACharacterController)),
            Root("FirstPlaySequence/Player", typeof(TORLAVAN.UMA.UMACharacterController)), Root("FirstPlaySequence/ChangedParticles", typeof(ParticleSystem)),
            Root("CameraFirstPlaySequence", typeof(Camera)), Root("AnimationTriggers", typeof(TORLAVAN.View.Student.AnimationTriggersFirstPlaySequence)),
        },
        // An island: its characters, path (built by LessonStructure's builder), finish, camera and audio; the controller wired to them.
        ["SceneIsland1"] = new[]
        {
            Root("Player", typeof(TORLAVAN.Islands.PlayerController)), Root("Player/Avatar", typeof(TORLAVAN.UMA.UMACharacterController)),
            Root("Guide", typeof(TORLAVAN.Islands.GuideController)), Root("Guide/Avatar", typeof(TORLAVAN.UMA.UMACharacterController)),
            Root("LessonStructure", typeof(TORLAVAN.Islands.LessonStructure)), Root("Finish", typeof(FinishIslandScript)),
            Root("CameraController", typeof(TORLAVAN.Islands.IslandCameraController)), Root("IslandAudio", typeof(TORLAVAN.Islands.IslandAudioController)),
            Root("IslandScene", typeof(TORLAVAN.Islands.IslandSceneController)),
        },
        ["SceneActivityRCFSet"] = new[] { Root("RCFActivitySet", typeof(TORLAVAN.RCF.RCFActivitySetController)) },
        ["SceneOverlayResults"] = new[] { Root("ResultsGuide", typeof(TORLAVAN.UMA.UMACharacterController)), Root("CameraCharacter", typeof(Camera)) },
    };

    /// <summary>"Scene/Object path" -> where the scene places the object (the guides of the character intro side by side before its camera).</summary>
    static readonly Dictionary<string, Vector3> positions = new Dictionary<string, Vector3>
    {
        ["SceneCharacterIntro/FirstPlaySequence/Jet"] = new Vector3(-1f, 0f, 0f), ["SceneCharacterIntro/FirstPlaySequence/Masie"] = new Vector3(1f, 0f, 0f),
        ["SceneCharacterIntro/CameraFirstPlaySequence"] = new Vector3(0f, 0f, -8f),
    };

    /// <summary>Animation clip -> what it does when played (the character intro's second camera part brings in the guides).</summary>
    static readonly Dictionary<string, Action<Animation>> clips = new Dictionary<string, Action<Animation>>
    {
        ["AnimCameraPart2"] = a => { a.transform.Find("Jet").gameObject.SetActive(true); a.transform.Find("Masie").gameObject.SetActive(true); },
    };

    /// <summary>"Type.field" -> the Resources path of the asset held there (the proxy's scenes are the ones it loads itself when unset).</summary>
    static readonly Dictionary<string, string> assets = new Dictionary<string, string>
    {
        ["StudentModuleProxy._sceneCharacterIntro"] = "SceneCharacterIntro", ["StudentModuleProxy._sceneUnits"] = "SceneUnits",
        // the USB wizard's row prefabs
        ["OverlayUSBSelection.ComponentUSBButton"] = "Prefabs/ComponentUSB", ["OverlayUSBLevelSelection.LevelButtonComponent"] = "Prefabs/ComponentLevelPlan",
        ["OverlayUSBPlatformSelection.usbPlatformComponent"] = "Prefabs/ComponentUSBPlatformSelector",
    };

    /// <summary>"Type.field" -> the subclass of the field's type that the prefab holds there.</summary>
    static readonly Dictionary<string, Type> prefabs = new Dictionary<string, Type>
    {
        ["OverlayOIDCLogin.browser"] = typeof(TORLAVAN.OIDC.OIDCBrowser),
        ["BrowserManager.browserPrefab"] = typeof(TORLAVAN.RCF.BrowserSprite),
        ["AvatarItemPanel.confirmPopupPrefab"] = typeof(TORLAVAN.Student.View.Components.ConfirmPurchasePopup),
        ["AvatarItemPanel.notEnoughPopupPrefab"] = typeof(TORLAVAN.Student.View.Components.CannotPurchasePopup),
        ["AvatarItemPanel.notOnlinePopupPrefab"] = typeof(TORLAVAN.Student.View.Components.CannotPurchasePopup),
        ["TeamPlayerCardContainer.graphic"] = typeof(Image),
    };

    /// <summary>"Type.field" -> how many items the prefab holds in that array (the error popup's layouts for 1, 2 and 3 buttons, a medal per Medal, a book's 4 page buttons, two texts a digit, a unit row's button, footstep clips).</summary>
    static readonly Dictionary<string, int> arrays = new Dictionary<string, int>
    {
        ["ErrorUI.buttonUIs"] = 3, ["ErrorButtonUI.buttons"] = 3, ["ErrorButtonUI.buttonTexts"] = 3,
        ["OverlayResults._spriteMedals"] = 6, ["OverlayLoadActivityTeacher.icons"] = 3, ["PlayerCard.FullNameText"] = 1,
        ["OverlayBookSpreadView.PageButtons"] = 4, ["TimerDigits.minuteDigits"] = 2, ["TimerDigits.secondDigits"] = 2,
        ["ComponentLessonPlanUnit.mainButtons"] = 1, ["PlayerController._footStepsGrass"] = 1, ["PlayerController._footStepsWood"] = 1,
    };

    /// <summary>"Type.field" whose object the prefab keeps in a container of its own (the activity HUD shows and hides its buttons' containers, the results their make points block).</summary>
    static readonly string[] wrapped = new[] { "Pause", "Back", "Next", "Done", "CheckAnswers", "OneByOne", "All", "Replay", "TryAgain" }.Select(b => "ActivityHUDStudent.button" + b).Append("OverlayResults._textMakePoints").ToArray();

    /// <summary>Type -> builds the content its prefab holds beyond placeholders.</summary>
    static readonly Dictionary<Type, Action<MonoBehaviour>> builders = new Dictionary<Type, Action<MonoBehaviour>>
    {
        // The island's path: a lesson node ahead of the player, its gate, then the finish flag.
        [typeof(TORLAVAN.Islands.LessonStructure)] = l => Field(l, "components",
            new List<LessonStructureComponent> { Part<TORLAVAN.Islands.LessonNode>(l, "LessonNode1", new Vector3(0f, 0f, 12f)), Part<TORLAVAN.Islands.LessonGateController>(l, "LessonGate1", new Vector3(0f, 0f, 18f)), Part<TORLAVAN.Islands.FinishFlagController>(l, "FinishFlag", new Vector3(0f, 0f, 24f)) }),
        // An activity page holds six activity panels, each in a canvas group.
        [typeof(TORLAVAN.Student.View.Components.ActivityContainerGrid)] = g => { for (int i = 1; i <= 6; i++) Child(((GameObject)Field(g, "pagePrefab")).transform, "Panel" + i, typeof(CanvasGroup), typeof(TORLAVAN.Student.View.Components.ActivityPanel)); },
        // The profile's tabs; the avatar editor's item panel, its category toggles, and the skin tone toggles.
        [typeof(TORLAVAN.Student.View.OverlayProfile)] = v => Tabs(v, ("Toggle_Avatar", typeof(TORLAVAN.Student.View.Components.ContentAvatar)),
            ("Toggle_Badges", typeof(TORLAVAN.Student.View.Components.ContentBadges)), ("Toggle_Settings", typeof(TORLAVAN.Student.View.Components.ContentSettings))),
        [typeof(TORLAVAN.Student.View.ViewAvatarEditor)] = v => ((List<TORLAVAN.Student.View.Components.AvatarItemPanel>)Field(v, "itemPanels")).Add(Child<TORLAVAN.Student.View.Components.AvatarItemPanel>(v, "ItemPanel")),
        [typeof(TORLAVAN.Student.View.Components.AvatarItemPanel)] = p => Toggles(p, "toggle2Tags", "tag", new[] { "Tops", "Hats", "Glasses", "Shoes" }.Select(t => ("Toggle_" + t, (object)Enum.Parse<TORLAVAN.Content.AvatarItemAsset.ItemTag>(t))).ToArray()),
        // The gender toggles and the profile's guide toggles are each in a toggle group, as are the tabs and the toggles above.
        [typeof(TORLAVAN.Student.View.Components.GenderEditor)] = e => Group(e, new[] { "buttonMale", "buttonFemale" }.Select(f => (Toggle)Field(e, f))),
        [typeof(TORLAVAN.Student.View.Components.ContentAvatar)] = c => Group(c, new[] { "buttonJet", "buttonMaisie" }.Select(f => (Toggle)Field(c, f))),
        [typeof(TORLAVAN.Student.View.Components.SkinToneEditor)] = e => Toggles(e, "toggleSets", "skinTone", Enumerable.Range(1, 3).Select(i => ("Toggle_SkinTone" + i, (object)Resources.Load<TORLAVAN.Content.SkinTone>("UMA/SkinTones/SkinTone" + i))).ToArray()),
        // A scene's avatar holds no recipe of its own: the code loads one.
        [typeof(TORLAVAN.UMA.UMACharacterController)] = c => ((TORLAVAN.UMA.UMACharacterController)c).recipe = null,
        // SceneUMA's libraries list the slot and overlay assets under Resources UMA/Slots and UMA/Overlays.
        [typeof(TORLAVAN.UMA.UMASlotLibrary)] = l => ((TORLAVAN.UMA.UMASlotLibrary)l).slotAssets.AddRange(Resources.LoadAll<UMA.SlotData>("UMA/Slots").Select(a => new TORLAVAN.UMA.UMAAssetDependency(a.slotName, a.name, "Assets/Resources/UMA/Slots/" + a.name + ".asset"))),
        [typeof(TORLAVAN.UMA.UMAOverlayLibrary)] = l => ((TORLAVAN.UMA.UMAOverlayLibrary)l).overlayAssets.AddRange(Resources.LoadAll<UMA.OverlayData>("UMA/Overlays").Select(a => new TORLAVAN.UMA.UMAAssetDependency(a.overlayName, a.name, "Assets/Resources/UMA/Overlays/" + a.name + ".asset"))),
        // a filter button is its own toggle; the filter overlay's first one, "All", has no filter type
        [typeof(TORLAVAN.Classroom.View.Components.FilterButton)] = v => Field(v, "toggle", v.GetComponents<Toggle>().FirstOrDefault() ?? v.gameObject.AddComponent<Toggle>()),
        [typeof(TORLAVAN.Classroom.View.OverlayActivityFilter)] = v =>
        {
            GameObject all = Child(v.transform.Find("filterButtonParent"), "All", typeof(Image), typeof(ContentSizeFitter), typeof(Text));
            all.GetComponent<Text>().text = "All";
            ((List<TORLAVAN.Classroom.View.Components.FilterButton>)Field(v, "filterButtons")).Add(all.AddComponent<TORLAVAN.Classroom.View.Components.FilterButton>());
            // the count's text sits in the count, which hides while All is on
            ((Text)Field(v, "bottomCountText")).transform.SetParent(((GameObject)Field(v, "bottomCount")).transform, false);
        },
        // The drawing tools' prefab is a canvas filling the screen, their drawing surface and mouse area filling it; the
        // tool buttons sit in the tools' panel, shown in drawing mode.
        [typeof(TeacherToolset)] = t =>
        {
            t.transform.position = new Vector3(Screen.width / 2, Screen.height / 2);
            foreach (Transform r in new[] { t.transform, ((TeacherToolset)t).surface.transform, (Transform)Field(t, "mouseArea") })
                ((RectTransform)r).sizeDelta = new Vector2(Screen.width, Screen.height);
            foreach (string button in new[] { "deleteButton", "undoButton", "redoButton", "maskButton", "penButton", "selectButton", "closeButton" })
                ((Component)Field(t, button)).transform.SetParent(((GameObject)Field(t, "activeToolsParent")).transform, false);
        },
        // The timer settings' controls sit in its root object, which Show and Hide turn on and off.
        [typeof(TimerSettings)] = t => Array.ForEach(t.transform.Cast<Transform>().Where(c => c.name != "rootGameObject").ToArray(), c => c.SetParent(((GameObject)Field(t, "rootGameObject")).transform, false)),
        [typeof(TORLAVAN.Classroom.View.OverlayControlbar)] = ControlBar, [typeof(TORLAVAN.Classroom.View.OverlayControlbarStudent)] = ControlBar,
        [typeof(TORLAVAN.Classroom.View.OverlayStudentManagement)] = StudentManagement, [typeof(TeamConfigurationsHandler)] = Teams,
        // A pupil's card starts unselected (its outline hidden); the class select button's label starts at "select class".
        [typeof(TORLAVAN.Classroom.View.Components.PlayerCard)] = c => ((GameObject)Field(c, "outline")).SetActive(false),
        [typeof(TORLAVAN.Classroom.View.Components.ScreenRewards)] = r => { foreach (string f in new[] { "selectClassText", "selectClassTextBlue" }) Field(Field(r, f), "_key", "teacherRewardsSelectClass"); },
        // The units view holds the class rewards' collector, its popup counting up on the view's profile badge.
        [typeof(TORLAVAN.Student.View.ViewUnits)] = v => Field(Field(Child<TORLAVAN.Student.View.HandleClassroomPoints>(v, "classroomPoints"), "popup"), "profileBadgeContainer", ((Component)Field(v, "_profileContainer")).gameObject),
        // A unit's progress panel: ten lesson nodes, each holding its ring in its first child's first child.
        [typeof(TORLAVAN.Student.View.Components.UnitPanel)] = p => ((List<Product_Student.ProgressNodeIcon>)p.GetType().GetField("lessonIcons", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(p)).AddRange(Enumerable.Range(0, 10).Select(i =>
        {
            GameObject icon = new GameObject("lessonIcon" + i), hexagon = new GameObject("hexagon");
            icon.transform.SetParent(p.transform, false);
            hexagon.transform.SetParent(icon.transform, false);
            new GameObject("ring").transform.SetParent(hexagon.transform, false);
            return icon.AddComponent<Product_Student.ProgressNodeIcon>();
        })),
        // The course carousel: one planet template, planets 10 apart, a next and a previous button.
        [typeof(TORLAVAN.Student.View.ViewCourseSelect)] = v =>
        {
            Field(v, "PlanetTemplates", new List<GameObject> { Resources.Load<GameObject>("Planets/Planet") });
            Field(v, "PlanetOffset", new Vector3(10f, 0f, 0f));
            foreach (string b in new[] { "next", "prev" })
                Field(v, b + "Buttons", new List<Button> { Child<Button>(v, b + "Button") });
        },
        [typeof(TORLAVAN.Student.View.OverlayStudentSettings)] = v =>
        {
            Tabs(v, ("Toggle_Settings", typeof(TORLAVAN.Student.View.AudioSettings)), ("Toggle_Join_Class", typeof(JoinClassUI)), ("Toggle_My_Courses", typeof(ActivateCourseUI)), ("Toggle_Progress", typeof(TORLAVAN.Student.View.Components.StudentProgressPane)));
            v.transform.Find("Toggle_SettingsPanel").gameObject.AddComponent<TORLAVAN.Student.View.ResolutionSettingsTab>();
        },
        // The teacher settings' option groups: each group's button is named after its group (BeforeLastName, FullScreenToggle, ...).
        // The USB wizard's number of installs is typed into an input field that shows its text in numberOfInstallsInput.
        [typeof(TORLAVAN.Teacher.View.Dashboard.OverlayUSBSelection)] = v =>
        {
            var shown = (Text)v.GetType().GetField("numberOfInstallsInput", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(v);
            shown.gameObject.AddComponent<InputField>().onValueChanged.AddListener(s => shown.text = s);
        },
        // The about view's browser starts hidden, on the app's about page.
        [typeof(TORLAVAN.Teacher.View.Dashboard.ViewAboutWebView)] = v =>
        {
            GameObject browser = ((Component)Field(v, "browser")).gameObject;
            browser.SetActive(false);
            Field(browser.AddComponent<ZenFulcrum.v3.EmbeddedBrowser.Browser>(), "_url", EndpointProxy.ABOUT_ME);
        },
        [typeof(TORLAVAN.Teacher.View.Dashboard.ViewSettings)] = v => Array.ForEach(v.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic), f => { if (f.FieldType.GetField("Button")?.GetValue(f.GetValue(v)) is Button b) b.name = f.Name; }),
    };

    /// <summary>Fills the view's toggleSet: for each tab a toggle named after it (the toggles in one group) and the panel it shows, holding the tab's component.</summary>
    static void Tabs(MonoBehaviour view, params (string name, Type panel)[] tabs)
    {
        const System.Reflection.BindingFlags field = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        var list = (System.Collections.IList)view.GetType().GetField("toggleSet", field).GetValue(view);
        foreach (var tab in tabs)
        {
            object item = Activator.CreateInstance(list.GetType().GetGenericArguments()[0]);
            GameObject toggle = new GameObject(tab.name), panel = new GameObject(tab.name + "Panel");
            toggle.transform.SetParent(view.transform, false);
            panel.transform.SetParent(view.transform, false);
            item.GetType().GetField("toggle", field).SetValue(item, toggle.AddComponent<Toggle>());
            item.GetType().GetField("activates", field).SetValue(item, panel);
            if (tab.panel != null)
                panel.AddComponent(tab.panel);
            // a profile tab's toggle turns its TabButton on and off (a persistent listener), which shows and hides its content
            if (panel.GetComponents<TORLAVAN.Student.View.Components.AbstractProfileContent>().FirstOrDefault() is var content && content != null)
            {
                var tabButton = Child<TORLAVAN.Student.View.Components.TabButton>(toggle.transform, "tab");
                Field(tabButton, "_content", content);
                toggle.GetComponent<Toggle>().onValueChanged.AddListener(on => tabButton.IsOn = on);
            }
            list.Add(item);
        }
        Group(view, list.Cast<object>().Select(t => (Toggle)Field(t, "toggle")));
    }

    /// <summary>Puts the toggles in one ToggleGroup on the owner, as the prefab does.</summary>
    static void Group(MonoBehaviour owner, IEnumerable<Toggle> toggles)
    {
        ToggleGroup group = owner.gameObject.AddComponent<ToggleGroup>();
        foreach (Toggle toggle in toggles)
            toggle.group = group;
    }

    /// <summary>
    /// The control bar's prefab: its controls sit in one panel (drawing mode hides and shows the bar's children), with a
    /// tool button (named tool + ToolMenu, in a container of its own) per tool.
    /// </summary>
    static void ControlBar(MonoBehaviour bar)
    {
        Transform panel = new GameObject("bar").transform;
        foreach (Transform child in bar.transform.Cast<Transform>().ToList())
            child.SetParent(panel, false);
        panel.SetParent(bar.transform, false);
        Field(bar, "toolButtons", Enum.GetValues(typeof(TORLAVAN.Classroom.View.OverlayControlbar.ToolButton.ToolMenu)).Cast<object>().Select(target =>
        {
            var tool = new TORLAVAN.Classroom.View.OverlayControlbar.ToolButton();
            Field(tool, "button", Child(Child(panel, "tool" + target + "Group").transform, "tool" + target, typeof(Button)).GetComponent<Button>());
            Field(tool, "target", target);
            return tool;
        }).ToArray());
        // The book popup holds its buttons; the timer sits on the bar, its tool button opening the bar's timer settings.
        ((Component)Field(bar, "bookButtonsPopupParent")).transform.SetParent(((GameObject)Field(bar, "bookButtonsPopup")).transform, false);
        GameObject timer = new GameObject("timer");
        timer.SetActive(false);
        timer.transform.SetParent(panel, false);
        TimerTool timerTool = timer.AddComponent<TimerTool>();
        Field(timerTool, "settingsButton", panel.Find("toolTeacherTimerGroup/toolTeacherTimer").GetComponent<Button>());
        Field(timerTool, "settingsObject", Field(bar, "timerSettings"));
        timer.SetActive(true);
    }

    /// <summary>Fills a list of toggle pairs (a struct with "toggle" and the named value field): for each, a toggle named as given (the toggles in one group).</summary>
    static void Toggles(MonoBehaviour owner, string listField, string valueField, params (string name, object value)[] pairs)
    {
        var list = (System.Collections.IList)Field(owner, listField);
        foreach (var pair in pairs)
        {
            object item = Activator.CreateInstance(list.GetType().GetGenericArguments()[0]);
            Field(item, "toggle", Child<Toggle>(owner, pair.name));
            Field(item, valueField, pair.value);
            list.Add(item);
        }
        Group(owner, list.Cast<object>().Select(t => (Toggle)Field(t, "toggle")));
    }

    static GameObject Child(Transform parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        Array.ForEach(components, c => go.AddComponent(c));
        return go;
    }

    /// <summary>A part of an island's path: a child of the structure at the given place, with a collider.</summary>
    static T Part<T>(MonoBehaviour structure, string name, Vector3 at) where T : Component
    {
        GameObject go = Child(structure.transform, name);
        go.transform.localPosition = at;
        go.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
        return go.AddComponent<T>();
    }

    /// <summary>Resources prefab -> what it holds (a point of interest sits on a child of its prefab).</summary>
    static readonly Dictionary<string, Action<GameObject>> prefabContent = new Dictionary<string, Action<GameObject>>
    {
        ["POI"] = go => Child(go.transform, "Point", typeof(PointOfInterest)),
        // An island's outro holds a finish behaviour where its first part pauses, and one at its end.
        ["Islands/OutroIsland1"] = go => Array.ForEach(new[] { "pause", "" }, id =>
        {
            var finished = ScriptableObject.CreateInstance<AnimatorFinishedComponent>();
            Field(finished, "identifier", id);
            go.GetComponent<Animator>().AddBehaviour(finished);
        }),
    };

    static T Child<T>(Component parent, string name) where T : Component => Child(parent.transform, name, typeof(T)).GetComponent<T>();

    /// <summary>Sets the field (the target's own or a base class's), or with no value reads it.</summary>
    static object Field(object target, string name, object value = null)
    {
        System.Reflection.FieldInfo field = null;
        for (Type t = target.GetType(); field == null; t = t.BaseType)
            field = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
        if (value == null)
            return field.GetValue(target);
        field.SetValue(target, value);
        return value;
    }

    /// <summary>The rewards overlay's prefab: a canvas with a tab per screen (its button switches to it, an image marks it).</summary>
    static void StudentManagement(MonoBehaviour view)
    {
        view.gameObject.AddComponent<Canvas>();
        view.gameObject.AddComponent<CanvasScaler>();
        Type[] screens = { typeof(TORLAVAN.Classroom.View.Components.ScreenRegister), typeof(TORLAVAN.Classroom.View.Components.ScreenRewards), typeof(TORLAVAN.Classroom.View.Components.ScreenLeaderboard) };
        Array tabs = Array.CreateInstance(Field(view, "buttons").GetType().GetElementType(), screens.Length);
        for (int i = 0; i < screens.Length; i++)
        {
            int at = i;
            object tab = Activator.CreateInstance(tabs.GetType().GetElementType());
            Button button = Child<Button>(view, "tab" + screens[i].Name.Substring(6));
            button.onClick.AddListener(() => ((TORLAVAN.Classroom.View.OverlayStudentManagement)view).OnSwitchViewButtonPressed(at));
            Field(tab, "Button", button);
            Field(tab, "Toggle", Child<Image>(button, "highlight"));
            Field(tab, "Element", Child(view.transform, screens[i].Name, screens[i]).GetComponent(screens[i]));
            tabs.SetValue(tab, i);
        }
        Field(view, "buttons", tabs);
    }

    /// <summary>The team screen's prefab: toggles for 1 to 4 teams (teams1..teams4); n teams show the first n of 4 containers.</summary>
    static void Teams(MonoBehaviour handler)
    {
        var containers = Enumerable.Range(0, 4).Select(i => Child<TORLAVAN.Classroom.View.Components.TeamPlayerCardContainer>(handler, "team" + i)).ToList();
        ((List<TORLAVAN.Classroom.View.Components.TeamPlayerCardContainer>)Field(handler, "allTeamContainers")).AddRange(containers);
        for (int n = 1; n <= 4; n++)
        {
            object toggle = new TeamConfigurationsHandler.Toggle2TeamsNumber();
            Field(toggle, "toggle", Child<Toggle>(handler, "teams" + n));
            Field(toggle, "howManyTeams", n);
            ((List<TeamConfigurationsHandler.Toggle2TeamsNumber>)Field(handler, "howManyTeamsToggles")).Add((TeamConfigurationsHandler.Toggle2TeamsNumber)toggle);
            var list = new TeamConfigurationsHandler.Teams2Containers();
            Field(list, "howManyTeams", n);
            list.TeamContainers.AddRange(containers.Take(n));
            ((List<TeamConfigurationsHandler.Teams2Containers>)Field(handler, "teamContainerLists")).Add(list);
        }
    }

    static KeyValuePair<string, Type[]> Root(string name, params Type[] components)
    {
        return new KeyValuePair<string, Type[]>(name, components);
    }

    public Backend.BackendServer Backend { get; private set; }

    /// <summary>Builds the first scene and, unless told not to, starts the backend stand-in; the frames run through Step.</summary>
    public static Player Start(string dataRoot, bool withBackend = true)
    {
        Engine.Reset();
        Engine.DataRoot = dataRoot;
        Engine.SceneTable.Clear();
        foreach (var scene in scenes)
            Engine.SceneTable[scene.Key] = scene.Value.ToList();
        foreach (var asset in assets)
            Engine.PrefabAssets[asset.Key] = asset.Value;
        foreach (var content in prefabContent)
            Resources.PrefabContent[content.Key] = content.Value;
        foreach (var clip in clips)
            Animation.ClipContent[clip.Key] = clip.Value;
        foreach (var position in positions)
            Engine.ScenePositions[position.Key] = position.Value;
        foreach (var prefab in prefabs)
            Engine.PrefabFields[prefab.Key] = prefab.Value;
        foreach (var array in arrays)
            Engine.PrefabArrays[array.Key] = array.Value;
        Engine.PrefabWrapped.UnionWith(wrapped);
        foreach (var builder in builders)
            Engine.PrefabBuilders[builder.Key] = builder.Value;
        Player player = new Player();
        // StreamingAssets: each folder there is the zip the code reads (RCFPlayer/ -> RCFPlayer.zip).
        foreach (string folder in Directory.GetDirectories(Application.streamingAssetsPath))
            if (!File.Exists(folder + ".zip"))
                System.IO.Compression.ZipFile.CreateFromDirectory(folder, folder + ".zip", System.IO.Compression.CompressionLevel.Optimal, true);
        if (withBackend)
            player.Backend = global::Backend.BackendServer.StartFromSettings(dataRoot);
        SceneManager.LoadScene("SceneMain");
        GameObject controller = GameObject.Find("_ViewController");
        controller.tag = "GameController";
        controller.GetComponent<UView.ViewController>().startingLocation = "ViewAppStart";
        GameObject.Find("Main Camera").tag = "MainCamera";
        return player;
    }

    public void Step(float deltaTime)
    {
        Engine.Step(deltaTime);
    }

    /// <summary>Runs frames of the given length until the condition holds or the time is spent.</summary>
    public bool RunUntil(Func<bool> condition, float seconds, float deltaTime = 0.1f)
    {
        for (float t = 0f; t < seconds; t += deltaTime)
        {
            if (condition())
                return true;
            Step(deltaTime);
            Thread.Sleep(1);
        }
        return condition();
    }

    public void Quit()
    {
        Engine.Quit();
        Backend?.Stop();
    }

    /// <summary>Runs one typed command on frames of a fixed length (for tests) and returns what it prints.</summary>
    public string Execute(string line)
    {
        string output = null;
        float waited = 0f;
        while (!TryExecute(line, waited, out output))
        {
            Step(0.1f);
            Thread.Sleep(1);
            waited += 0.1f;
        }
        return output;
    }

    /// <summary>
    /// Runs a typed command if it can run now. False when it waits: for its target to appear (up to
    /// ten seconds) or, for `wait`, for the seconds to pass.
    /// </summary>
    public bool TryExecute(string line, float waited, out string output)
    {
        output = "";
        string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return true;
        switch (parts[0])
        {
            case "show":
                output = Show();
                return true;
            case "click" when parts.Length > 1:
                return Click(line.Trim().Substring(6).Trim(), waited, out output);
            case "tap" when parts.Length > 1:
                return Tap(parts[1], waited, out output);
            case "drag" when parts.Length > 2:
                return Drag(parts[1], parts[2], waited, out output);
            case "type" when parts.Length > 2:
                return Type(parts[1], parts[2], waited, out output);
            case "page" when parts.Length > 2:
                return Page(parts[1], parts[2], waited, out output);
            case "console" when parts.Length > 1:
                output = Opencoding.CommandHandlerSystem.CommandHandlers.Execute(line.Trim().Substring(8)) is string printed && printed.Length > 0 ? printed + "\n" : "";
                return true;
            case "wait" when parts.Length > 1:
                return waited >= float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
            case "quit":
                Application.Quit();
                return true;
            default:
                output = "unknown command: " + line + "\n";
                return true;
        }
    }

    /// <summary>The open location, then the overlays in the order they were opened.</summary>
    static IEnumerable<GameObject> OpenViews()
    {
        UView.ViewController controller = UnityEngine.Object.FindObjectOfType<UView.ViewController>();
        if (controller == null)
            return new GameObject[0];
        return new[] { controller.currentLocation }.Concat(controller.showingOverlays).Where(v => v != null).Select(v => v.gameObject);
    }

    /// <summary>The pages of the browsers that the open views host, last opened first.</summary>
    static IEnumerable<ZenFulcrum.v3.EmbeddedBrowser.Browser> OpenPages()
    {
        return OpenViews().Reverse().SelectMany(v => v.GetComponentsInChildren<TORLAVAN.RCF.BrowserManager>()).Select(m => m.browser).Where(b => b != null && b.PageText != null);
    }

    static T Get<T>(GameObject go) where T : Component
    {
        return go.GetComponents<T>().FirstOrDefault();
    }

    /// <summary>Active objects by name (or PARENT/NAME), the views last opened first.</summary>
    static GameObject FindActive(string name)
    {
        foreach (GameObject view in OpenViews().Reverse())
            foreach (Transform t in view.GetComponentsInChildren<Transform>())
                if (t.gameObject.name == name || name.Contains('/') && name.EndsWith("/" + t.gameObject.name) && t.parent != null && t.parent.name == name.Split('/')[^2])
                    return t.gameObject;
        return GameObject.Find(name);
    }

    static string Label(GameObject go)
    {
        Text text = go.GetComponentsInChildren<Text>().FirstOrDefault(t => !string.IsNullOrEmpty(t.text));
        return text != null ? " \"" + text.text + "\"" : "";
    }

    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameObject view in OpenViews().Concat(UnityEngine.Object.FindObjectsOfType<TORLAVAN.Student.View.Components.ActivityHUDStudent>().Select(h => h.gameObject)))
        {
            sb.AppendLine("== " + view.name);
            foreach (Transform t in view.GetComponentsInChildren<Transform>())
            {
                GameObject go = t.gameObject;
                if (Get<Button>(go) is Button b)
                    sb.AppendLine("  [button " + go.name + "]" + Label(go) + (b.interactable ? "" : " (disabled)"));
                else if (Get<Toggle>(go) is Toggle tg)
                    sb.AppendLine("  [toggle " + go.name + " " + (tg.isOn ? "on" : "off") + "]" + Label(go));
                else if (Get<Slider>(go) is Slider sl)
                    sb.AppendLine("  [slider " + go.name + " " + sl.value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]");
                else if (Get<InputField>(go) is InputField input)
                    sb.AppendLine("  [input " + go.name + ": " + input.text + "]");
                else if (Get<Text>(go) is Text text && !string.IsNullOrEmpty(text.text) && !go.GetComponentsInParent<Button>().Any())
                    sb.AppendLine("  " + go.name + ": " + text.text.Replace("\n", " / "));
                else if (Get<TMPro.TMP_Text>(go) is TMPro.TMP_Text tmp && !string.IsNullOrEmpty(tmp.text) && !go.GetComponentsInParent<Button>().Any())
                    sb.AppendLine("  " + go.name + ": " + tmp.text.Replace("\n", " / "));
            }
            foreach (TORLAVAN.RCF.BrowserManager manager in view.GetComponentsInChildren<TORLAVAN.RCF.BrowserManager>())
                if ((manager.browser ?? Get<ZenFulcrum.v3.EmbeddedBrowser.Browser>(manager.gameObject)) is var page && page != null && page.PageText != null)
                {
                    string text = Regex.Replace(Regex.Replace(page.PageText, @"<(head|script)[^>]*>.*?</\1>|<[^>]+>", " ", RegexOptions.Singleline), @"\s+", " ").Trim();
                    if (text != "")
                        sb.AppendLine("  page: " + System.Net.WebUtility.HtmlDecode(text));
                    foreach (string field in page.FormInputs)
                        sb.AppendLine("  [page input " + field + ": " + (page.FormValues.TryGetValue(field, out string v) ? v : "") + "]");
                    foreach (var button in page.FormButtons)
                        sb.AppendLine("  [page button " + button.Key + "] \"" + button.Value + "\"");
                    if (page.PageError != null)
                        sb.AppendLine("  page error: " + page.PageError);
                }
        }
        foreach (var browser in UnityEngine.Object.FindObjectsOfType<ZenFulcrum.v3.EmbeddedBrowser.Browser>().Where(b => b.FunctionCalls.Count > 0))
            sb.AppendLine("  (page calls) " + string.Join(", ", browser.FunctionCalls.TakeLast(12).Select(c => c.Key + "(" + string.Join(",", c.Value.Select(a => a.AsJSON)) + ")")));
        return sb.ToString();
    }

    /// <summary>The page of the latest ready browser calls the code's function FUNCTION with the JSON arguments.</summary>
    bool Page(string function, string json, float waited, out string output)
    {
        output = "";
        var browser = UnityEngine.Object.FindObjectsOfType<ZenFulcrum.v3.EmbeddedBrowser.Browser>().LastOrDefault(b => b.IsReady);
        if (browser == null && waited < CommandTimeout)
            return false;
        try
        {
            var args = Newtonsoft.Json.Linq.JToken.Parse(json);
            browser.SendFromPage(function, (args as Newtonsoft.Json.Linq.JArray ?? new Newtonsoft.Json.Linq.JArray(args)).Select(a => new ZenFulcrum.v3.EmbeddedBrowser.JSONNode(a)).ToArray());
        }
        catch (Exception e)
        {
            output = "page: " + e.Message + "\n";
        }
        return true;
    }

    bool Click(string name, float waited, out string output)
    {
        output = "";
        GameObject go = FindActive(name);
        if (go != null)
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        else if (OpenPages().Any(p => p.Submit(name)))
            return true;
        else if (waited < CommandTimeout)
            return false;
        else
            output = "not found: " + name + "\n";
        return true;
    }

    bool tapping;

    /// <summary>Presses the mouse where a camera of NAME's scene sees the centre of NAME's collider; releases it on the next frame.</summary>
    bool Tap(string name, float waited, out string output)
    {
        output = "";
        if (tapping)
        {
            Input.SetMouseButton(0, false);
            return !(tapping = false);
        }
        Collider collider = GameObject.Find(name)?.GetComponents<Collider>().FirstOrDefault();
        if (collider == null)
        {
            output = waited < CommandTimeout ? "" : "not found: " + name + "\n";
            return waited >= CommandTimeout;
        }
        Vector3 centre = collider.transform.TransformPoint((collider as BoxCollider)?.center ?? Vector3.zero);
        Camera camera = Camera.allCameras.FirstOrDefault(c => c.gameObject.scene == collider.gameObject.scene && c.WorldToViewportPoint(centre) is Vector3 v && v.z > 0 && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1);
        if (camera == null)
        {
            output = "not in view: " + name + "\n";
            return true;
        }
        Input.SetMousePosition(camera.WorldToScreenPoint(centre));
        Input.SetMouseButton(0, true);
        return !(tapping = true);
    }

    const int DragFrames = 4;
    int dragFrame = -1;
    GameObject dragTarget;
    PointerEventData dragPointer;

    /// <summary>
    /// A frame a call: the press on NAME at the first point (pointer down), DragFrames moves to the second (the drag
    /// begins where it was pressed, then a drag a move), then the release (end drag, pointer up).
    /// </summary>
    bool Drag(string name, string points, float waited, out string output)
    {
        output = "";
        float[] p = points.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        Vector2 from = new Vector2(p[0], p[1]), to = new Vector2(p[2], p[3]);
        if (dragFrame < 0)
        {
            // The press lands on what takes pointer input: of the objects named NAME, a graphic that is a raycast target first.
            if ((dragTarget = UnityEngine.Object.FindObjectsOfType<Graphic>().FirstOrDefault(g => g.name == name && g.enabled && g.raycastTarget)?.gameObject ?? FindActive(name)) == null)
            {
                output = waited < CommandTimeout ? "" : "not found: " + name + "\n";
                return waited >= CommandTimeout;
            }
            dragPointer = new PointerEventData(EventSystem.current) { position = from };
            Input.SetMousePosition(from);
            Input.SetMouseButton(0, true);
            ExecuteEvents.Execute(dragTarget, dragPointer, ExecuteEvents.pointerDownHandler);
        }
        else if (dragFrame < DragFrames)
        {
            if (dragFrame == 0)
                ExecuteEvents.Execute(dragTarget, dragPointer, ExecuteEvents.beginDragHandler);
            Vector2 at = Vector2.Lerp(from, to, (dragFrame + 1) / (float)DragFrames);
            dragPointer.delta = at - dragPointer.position;
            dragPointer.position = at;
            Input.SetMousePosition(at);
            ExecuteEvents.Execute(dragTarget, dragPointer, ExecuteEvents.dragHandler);
        }
        else
        {
            ExecuteEvents.Execute(dragTarget, dragPointer, ExecuteEvents.endDragHandler);
            ExecuteEvents.Execute(dragTarget, dragPointer, ExecuteEvents.pointerUpHandler);
            Input.SetMouseButton(0, false);
            dragFrame = -1;
            return true;
        }
        dragFrame++;
        return false;
    }

    bool Type(string name, string text, float waited, out string output)
    {
        output = "";
        GameObject go = FindActive(name);
        InputField input = go == null ? null : Get<InputField>(go);
        if (go != null && Get<Slider>(go) is Slider slider)
            slider.value = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        else if (input == null)
        {
            if (OpenPages().Any(p => p.FillField(name, text)))
                return true;
            if (waited < CommandTimeout)
                return false;
            output = "not found: " + name + "\n";
            return true;
        }
        else
        {
            input.text = text;
            input.DeactivateInputField();
        }
        return true;
    }

    public static int Main(string[] args)
    {
        int at = Array.IndexOf(args, "--data");
        string dataRoot = at >= 0 && at + 1 < args.Length ? args[at + 1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Program");
        Directory.CreateDirectory(dataRoot);
        Player player = Start(dataRoot, !args.Contains("--offline"));
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        string pending = null;
        double pendingSince = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            while (pending != null || commands.TryTake(out pending))
            {
                if (!player.TryExecute(pending, (float)(now - pendingSince), out string output))
                    break;
                Console.Out.Write(output);
                Console.Out.Flush();
                pending = null;
                pendingSince = now;
            }
            if (pending == null)
                pendingSince = now;
            player.Step((float)(now - last));
            last = now;
            Thread.Sleep(16);
        }
        player.Quit();
        return 0;
    }
}
