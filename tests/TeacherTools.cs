using System.Collections.Generic;
using System.IO;
using System.Linq;
using TORLAVAN.Classroom.Model;
using TORLAVAN.IXVALIN;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data.Users;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue #9: book spreads, drawing tools and annotations, timers, class rewards.</summary>
public class TeacherTools
{
    /// <summary>Signs tom in and picks Class 1A as the class select does.</summary>
    static void SelectClass(Run run)
    {
        run.Backend.GiveSubscription("tom", "b-navio-l1");
        Assert.True(run.SignIn("tom", "tom-pw"));
        Assert.True(run.Until(() => ClassProxy.instance.IsDone && ManifestProxy.instance.IsDone));
        ClassProxy.instance.SetCurrentClass(ClassProxy.instance.GetClasses().First(c => c.Name == "Class 1A"));
    }

    /// <summary>Then takes the calls of the class menu's Teach lessons and the classroom module on lesson 1.</summary>
    static void StartLesson(Run run)
    {
        SelectClass(run);
        bool swapped = false;
        SubscriptionProxy.instance.SetActiveSubscription(ClassProxy.instance.CurrentClass.GetSubscriptionByType(SubscriptionVO.SubscriptionType.TapAndTeach), a => swapped = true);
        Assert.True(run.Until(() => swapped));
        ClassLessonProxy.instance.StartLesson(CourseProxy.instance.CurrentCourse.Lessons[0]);
    }

    /// <summary>
    /// Opens the book view as the control bar's book button does, on pages 4 and 9 of the Activity Book, a book holding
    /// the spread 4-5 (its page file in the content folder, as the lesson download leaves it) and no page 9.
    /// </summary>
    static OverlayBookSpreadView OpenBook(Run run)
    {
        string page = Path.Combine(RCFConstants.ContentPath, "books/ab/pages/4_5.png");
        Directory.CreateDirectory(Path.GetDirectoryName(page));
        File.WriteAllBytes(page, new Texture2D(40, 20).EncodeToPNG());
        BookSpreadVO book = new BookSpreadVO("1", "AB", new List<PageSpreadVO> { new PageSpreadVO("p", "1", "books/ab/4_5.png", page, new List<int> { 4, 5 }) });
        ViewControllerProxy.instance.GetViewController().OpenOverlay<OverlayBookSpreadView>(new PrintPageReference(new List<int> { 4, 9 }, "AB", book));
        OverlayBookSpreadView view = Object.FindObjectOfType<OverlayBookSpreadView>();
        // The drawing tools' canvas fills the screen, as their prefab's does.
        TeacherToolset tools = Object.FindObjectOfType<TeacherToolset>();
        tools.transform.position = new Vector3(Screen.width / 2, Screen.height / 2);
        foreach (RectTransform r in new[] { tools.transform, tools.surface.transform, tools.transform.Find("mouseArea") }.Cast<RectTransform>())
            r.sizeDelta = new Vector2(Screen.width, Screen.height);
        run.Player.Execute("wait 0.3");
        return view;
    }

    static T Child<T>(Component parent, string name) where T : Component
    {
        return parent.GetComponentsInChildren<T>(true).First(c => c.name == name);
    }

    /// <summary>Presses the drawing surface at the first point, moves the mouse through the others a frame each, lets go.</summary>
    static void Stroke(Run run, GameObject surface, params Vector2[] points)
    {
        ExecuteEvents.Execute(surface, new PointerEventData(EventSystem.current) { position = points[0] }, ExecuteEvents.pointerDownHandler);
        Input.SetMouseButton(0, true);
        foreach (Vector2 p in points)
        {
            Input.SetMousePosition(p);
            run.Player.Step(0.1f);
        }
        Input.SetMouseButton(0, false);
        ExecuteEvents.Execute(surface, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
        run.Player.Execute("wait 0.2");
    }

    static void Drag(GameObject target, Vector2 from, Vector2 to)
    {
        PointerEventData pointer = new PointerEventData(EventSystem.current) { position = from };
        ExecuteEvents.Execute(target, pointer, ExecuteEvents.beginDragHandler);
        pointer.position = to;
        pointer.delta = to - from;
        ExecuteEvents.Execute(target, pointer, ExecuteEvents.dragHandler);
        ExecuteEvents.Execute(target, pointer, ExecuteEvents.endDragHandler);
    }

    static float[] Xs(TeacherBrushAnnotation stroke)
    {
        return stroke.Path.Select(p => Mathf.Round(p.x * Screen.width)).ToArray();
    }

    [Fact]
    public void AStrokeIsUndoneAndRedoneAMaskMovedAndTheSlideSavedAndLoadedBack()
    {
        using (Run run = new Run())
        {
            StartLesson(run);
            OpenBook(run);
            run.Player.Execute("click toolToggleButton");
            run.Player.Execute("click penButton");
            TeacherToolset tools = Object.FindObjectOfType<TeacherToolset>();
            Assert.True(tools.DrawingModeEnabled);
            // A point every 10 pixels: none while the mouse rests, none for a 5-pixel move; the last again at the end.
            Stroke(run, tools.surface.gameObject, new Vector2(100, 100), new Vector2(130, 100), new Vector2(130, 100), new Vector2(135, 100), new Vector2(160, 100));
            Assert.Equal(new[] { 100f, 130f, 160f, 160f }, Xs(Object.FindObjectOfType<TeacherBrushAnnotation>()));
            run.Player.Execute("click undoButton");
            Assert.Null(Object.FindObjectOfType<TeacherBrushAnnotation>());
            run.Player.Execute("click redoButton");
            Assert.Equal(new[] { 100f, 130f, 160f, 160f }, Xs(Object.FindObjectOfType<TeacherBrushAnnotation>()));

            run.Player.Execute("click maskButton");
            run.Player.Execute("wait 0.2");
            TeacherMaskAnnotation mask = Object.FindObjectOfType<TeacherMaskAnnotation>();
            Assert.Equal(new Rect(690, 270, 540, 540), mask.MaskRect);
            Assert.True(Child<Transform>(mask, "invertedBackground").gameObject.activeSelf);
            Drag(mask.gameObject, new Vector2(960, 540), new Vector2(1060, 500));
            Assert.Equal(new Rect(790, 310, 540, 540), mask.MaskRect);

            run.Player.Execute("click closeButton");
            Assert.False(tools.DrawingModeEnabled);
            string saved = File.ReadAllText(Path.Combine(ApplicationProxy.instance.CacheDataPath, "TempData", "SlideAnnotations", "set-10AB"));
            Assert.Contains("TeacherBrushAnnotation", saved);
            Assert.Contains("\"MaskRectX\":\"790\"", saved);
            run.Player.Execute("click CloseButton");
            run.Player.Execute("wait 0.2");
            Assert.Null(Object.FindObjectOfType<BaseAnnotation>());
            OpenBook(run);
            Assert.Equal(new[] { 100f, 130f, 160f, 160f }, Xs(Object.FindObjectOfType<TeacherBrushAnnotation>()));
            Assert.Equal(new Rect(790, 310, 540, 540), Object.FindObjectOfType<TeacherMaskAnnotation>().MaskRect);
        }
    }

    [Fact]
    public void ABookSpreadPagesForwardToAPlaceholderAndZoomsBySliderButtonsAndWheel()
    {
        using (Run run = new Run())
        {
            StartLesson(run);
            OverlayBookSpreadView view = OpenBook(run);
            Transform image = Child<Transform>(view, "imageRectTrans");
            string screen = run.Player.Execute("show");
            Assert.Contains("text: Activity Book, Meet the class, p. 4, 5", screen);
            Assert.Contains("[button PageButtons1] \"2\"", screen);
            Assert.DoesNotContain("PageButtons2", screen);
            Assert.Equal(new Vector2(40, 20), ((RectTransform)image).sizeDelta);
            Assert.Equal(5f, image.localScale.x);

            run.Player.Execute("click NextButton");
            screen = run.Player.Execute("show");
            Assert.Contains("text: Activity Book, Meet the class, p. 9", screen);
            Assert.Contains("[button PreviousButton]", screen);
            Assert.DoesNotContain("[button NextButton]", screen);
            Assert.Equal("BookSpreadNotFound(Clone)", Child<RawImage>(view, "image").texture.name);

            run.Player.Execute("click PageButtons0");
            Assert.Equal(5f, image.localScale.x);
            Child<Slider>(view, "slider").value = 1f;
            Assert.Equal(15f, image.localScale.x);
            Assert.True(Child<Transform>(view, "ToolTipPopup").gameObject.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt(UserProxy.instance.authedUserID + "_HasEverZoomed"));
            Assert.Contains("[button toolToggleButtonDisabled]", run.Player.Execute("show"));
            run.Player.Execute("click zoomOut");
            Assert.Equal(14.75f, image.localScale.x);
            Input.SetMouseScrollDelta(new Vector2(0, -1));
            run.Player.Step(0.1f);
            Assert.Equal(14.25f, image.localScale.x);
            run.Player.Execute("click zoomReset");
            Assert.Equal(5f, image.localScale.x);
            Assert.DoesNotContain("toolToggleButtonDisabled", run.Player.Execute("show"));
        }
    }

    static string Shown(Component digits, params string[] names)
    {
        return string.Concat(names.Select(n => Child<Text>(digits, n).text));
    }

    static void Press(Component root, string button)
    {
        Run.Press(Child<Button>(root, button).gameObject);
    }

    [Fact]
    public void TheControlBarTimerAndTheTimerWindowAreSetStartedAndExpire()
    {
        using (Run run = new Run(withBackend: false))
        {
            Assert.True(run.Until(() => run.Shows("== ViewLogin")));
            // No code opens either yet: the control bar's prefab holds the timer, and the window sits under a canvas.
            TimerTool tool = new GameObject("TimerTool").AddComponent<TimerTool>();
            GameObject window = new GameObject("TeacherTimer");
            window.transform.SetParent(new GameObject("Canvas", typeof(Canvas)).transform);
            TeacherTimer teacherTimer = window.AddComponent<TeacherTimer>();
            run.Player.Step(0.1f);
            string[] toolDigits = { "minuteDigits0", "minuteDigits1", "secondDigits0", "secondDigits1" };
            string[] windowDigits = { "timerTextMin100", "timerTextMin0", "timerTextSec100", "timerTextSec0" };
            TimerDigits digits = Child<TimerDigits>(tool, "digitsMinimised");

            run.Player.Execute("click settingsButton");
            Assert.False(Child<Button>(tool, "startButton").interactable);
            run.Player.Execute("click secondsPlus");
            Assert.Equal("0001", Shown(digits, toolDigits));
            run.Player.Execute("click startButton");
            Assert.Equal("Resume", Child<Text>(tool, "startButtonText").text);
            Assert.False(Child<Transform>(tool, "rootGameObject").gameObject.activeSelf);

            // Holding the window's + button (a TeacherTimerButton) repeats it.
            GameObject add = Child<Button>(window.transform, "addSecondButton").gameObject;
            ExecuteEvents.Execute(add, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            run.Player.Execute("wait 1.5");
            ExecuteEvents.Execute(add, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
            Assert.NotEqual("0000", Shown(window.transform, windowDigits));
            Press(window.transform, "resetButton");
            Assert.Equal("0000", Shown(window.transform, windowDigits));
            Press(window.transform, "addSecondButton");
            Press(window.transform, "startStopButton");
            Assert.True(teacherTimer.isRunning);

            // Both count down on the wall clock (DateTime.Now), not on the frames: a second passes.
            Animator alarm = Child<Animator>(tool, "alarmAnimator");
            Assert.True(run.Until(() => alarm.GetBool("expired") && !teacherTimer.isRunning, 600));
            Assert.Equal("0000", Shown(digits, toolDigits));
            Assert.Equal("endSound", Child<AudioSource>(tool, "timerAudioSource").clip.name);
            Assert.Equal("0000", Shown(window.transform, windowDigits));
            Assert.Equal("endSound", Child<AudioSource>(window.transform, "timerAudioSource").clip.name);
        }
    }

    static string Rewards(Run run, string userId)
    {
        string given = null;
        run.Backend.Edit(s => given = string.Join(",", s.ProgressOf(userId, "cu-navio-l1")["rewards"].Select(r => (string)r["value"])));
        return given;
    }

    [Fact]
    public void TheRegisterPointsAndTeamsAreKeptAndTheSubmittedRewardsReachTheBackend()
    {
        using (Run run = new Run())
        {
            SelectClass(run);
            // As the register, the rewards screen and its close call the proxy.
            StudentVO anna = ClassProxy.instance.Classmates[0], ben = ClassProxy.instance.Classmates[1];
            TeacherRewardProxy rewards = TeacherRewardProxy.instance;
            rewards.RegisterStudentsNew(ClassProxy.instance.Classmates.ToList());
            List<TORLAVAN.Classroom.Model.Data.TeamVO> teams = rewards.GetOrCreateTeamConfiguration(2);
            Assert.Equal(new[] { anna, ben }, teams.SelectMany(t => t.Students));
            rewards.UnregisterStudent(ben);
            Assert.Empty(teams[1].Students);
            Assert.Null(rewards.RandomPlayer(new[] { anna }));
            Assert.Equal(0, rewards.GiveReward(ben, true));
            rewards.RegisterStudent(ben);
            Assert.Equal(new[] { ben }, teams[1].Students);
            Assert.Equal(ben, rewards.RandomPlayer(new[] { anna }));
            rewards.GiveReward(anna, true);
            Assert.Equal(10, rewards.GiveReward(anna, true));
            Assert.Equal(-5, rewards.GiveReward(ben, false));

            bool submitted = false;
            rewards.studentRewardsSubmittedEvent += () => submitted = true;
            rewards.SubmitRewardsAndPunishments();
            Assert.True(submitted);
            Assert.Equal(0, rewards.GetRewardForStudent(anna));
            Assert.True(run.Until(() => Rewards(run, "u-anna") == "10"));
            Assert.Equal("-5", Rewards(run, "u-ben"));
        }
    }
}
