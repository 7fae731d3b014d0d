/*
 * Plays student flows end to end. Student builds a Run with the given bundles subscribed, signs
 * in, passes the new-content popup and the character intro, and returns on ViewUnits; the caller
 * disposes it. Choose, Open and PlayHello build on each other: they go from the islands to a
 * chosen activity panel and answer the player page's calls with Page commands that imitate its
 * Unity.call messages. PlayHello ends on the results overlay. The tests then check the screen,
 * files under DataRoot and the backend's stored progress and assessments.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TORLAVAN.Model;
using Xunit;

public class Students
{
    /// <summary>
    /// Anna, given the courses' bundles, signs in, passes the new-content popup and the character intro (picking Jet)
    /// and reaches the islands (the server set up by before, e.g. a failing route).
    /// </summary>
    internal static Run Student(params string[] bundles) => Student(null, bundles);

    /// <summary>
    /// before runs on the backend ahead of any subscription or sign-in, so any route failure it
    /// arms is in place for the whole flow.
    /// </summary>
    static Run Student(System.Action<Backend.BackendServer> before, params string[] bundles)
    {
        Run run = new Run();
        before?.Invoke(run.Backend);
        foreach (string bundle in bundles)
            run.Backend.GiveSubscription("anna", bundle);
        Assert.True(run.SignIn("anna", "anna-pw"));
        Assert.True(run.Until(() => run.Shows("[button closePopupButton]"), 60));
        run.Player.Execute("click closePopupButton");
        Intro(run);
        Assert.True(run.Until(() => run.Location == "ViewUnits"));
        return run;
    }

    /// <summary>The character intro, once it has played (1.2 s): confirm, then tap the guide.</summary>
    internal static void Intro(Run run, string guide = "Jet")
    {
        Assert.True(run.Until(() => run.Location == "ViewCharacterIntro", 60));
        // Waiting 2 seconds outlasts the intro's 1.2 s play before the confirm click.
        run.Player.Execute("wait 2");
        run.Player.Execute("click _buttonConfirm");
        run.Player.Execute("tap " + guide);
    }

    /// <summary>The typed command for the player page sending Unity.call({"name": name, "response": response}).</summary>
    static string Page(string name, string response = null)
    {
        // The message is built by concatenation with response inserted raw, so response must
        // already be valid JSON. JsonConvert.ToString then quotes and escapes the whole message as
        // one string literal. For example, Page("contentLoaded") gives page Unity.call
        // "{\"name\":\"contentLoaded\"}".
        return "page Unity.call " + JsonConvert.ToString("{\"name\":\"" + name + "\"" + (response == null ? "" : ",\"response\":" + response) + "}");
    }

    /// <summary>From the islands: Play, the lesson's node on the island, the activity's panel, then the page loads the library.</summary>
    static void Choose(Run run, string panel)
    {
        run.Player.Execute("click _buttonPlay");
        // The lessons view is ready once the island select button shows. LessonNode1 then opens
        // the activity select, headed by the lesson title.
        Assert.True(run.Until(() => run.Location == "ViewLessons" && run.Shows("[button _buttonIslandSelect]"), 60));
        run.Player.Execute("tap LessonNode1");
        Assert.True(run.Until(() => run.Shows("_textLessonTitle: Meet the class")));
        // Panel buttons are addressed as panel/_button. The page's main( call is answered with
        // rcfLibraryLoaded.
        run.Player.Execute("click " + panel + "/_button");
        Assert.True(run.Until(() => run.Shows("(page calls) main(")));
        run.Player.Execute(Page("rcfLibraryLoaded"));
    }

    /// <summary>Choose, then the page loads the activity.</summary>
    static void Open(Run run, string panel)
    {
        Choose(run, panel);
        // After loadActivity( the page reports contentLoaded. The activity may open as
        // ViewActivity or as the result control bar overlay, so either location ends the wait.
        Assert.True(run.Until(() => run.Shows("loadActivity(")));
        run.Player.Execute(Page("contentLoaded"));
        Assert.True(run.Until(() => run.Location == "ViewActivity" || run.Location == "OverlayActivityResultControlbar"));
    }

    /// <summary>Plays "Hello!" (the first panel) and answers its item right.</summary>
    static void PlayHello(Run run)
    {
        Open(run, "Panel1");
        run.Player.Execute("click buttonDone");
        Assert.True(run.Until(() => run.Shows("getResults()")));
        // The item check message comes before submitAnswers. Both carry act-1 with a score of 1,
        // which the results show as 1/1.
        run.Player.Execute(Page("checkedAnswersItemBased", "{\"item\":\"item-1\",\"answers\":{\"activity_id\":\"act-1\",\"score\":1}}"));
        run.Player.Execute(Page("submitAnswers", "{\"activity_id\":\"act-1\",\"score\":1}"));
        Assert.True(run.Until(() => run.Shows("== OverlayResults")));
    }

    [Fact]
    public void AnActivityChosenOnTheIslandIsPlayedAndItsResultsShowItsScore()
    {
        using (Run run = Student("b-navio-l1"))
        {
            PlayHello(run);
            string results = run.Player.Execute("show");
            Assert.Contains("_textTitle: Practice complete!", results);
            Assert.Contains("_textScoreProgress: 1/1", results);
            // The set's index.html in the data root's content folder holds the activity's title,
            // so the package was written there.
            Assert.Contains("Hello!", File.ReadAllText(Path.Combine(run.DataRoot, "rcf", "content", "set-1", "index.html")));
            // The result and its medal reach the backend.
            var stored = run.Backend.State.ProgressOf("u-anna", "cu-navio-l1");
            // The result and medal can arrive after the overlay shows, so the check waits for them
            // instead of reading them at once.
            Assert.True(run.Until(() => stored["results"]["set-1"] != null && stored["medals"].Any()));
            // A full score of 1 is stored as highScore 1, with a single green medal.
            Assert.Equal(1, (int)stored["results"]["set-1"]["highScore"]);
            Assert.Equal("green", (string)Assert.Single(stored["medals"])["tag"]);
            // Continue: the lesson's next set plays.
            run.Player.Execute("click _buttonContinue");
            // The one set controller in the scene must now hold set-2. SingleOrDefault yields null
            // when there is none and throws when there are several.
            Assert.True(run.Until(() => UnityEngine.Object.FindObjectsOfType<TORLAVAN.RCF.RCFActivitySetController>().SingleOrDefault()?.Data?.ActivitySet.ActivitySetID == "set-2"));
        }
    }

    [Fact]
    public void AnActivityPackageTheCdnFailsToSendShowsTheErrorsTitleAndText()
    {
        // The package route is failed before sign-in, so the download that Choose starts cannot
        // succeed.
        using (Run run = Student(b => b.FailRoute("set-1.zip", 100), "b-navio-l1"))
        {
            Choose(run, "Panel1");
            // Two retries, a token refresh (after its 5 s throttle on the machine's clock) and its retry fail: then the popup.
            Assert.True(run.Until(() => run.Shows("== ViewError"), 600));
            string error = run.Player.Execute("show");
            Assert.Contains("errorTitleText: Missing data", error);
            // The whole error text is checked, including the package path in color markup.
            Assert.Contains("errorText: The activity package <color=red>content/set-1/set-1.zip</color> could not be downloaded. /  / If this keeps happening, please contact customer service.", error);
        }
    }

    [Fact]
    public void ThePauseMenuResumesTheActivityAndQuitsToTheIsland()
    {
        using (Run run = Student("b-navio-l1"))
        {
            Open(run, "Panel1");
            // Pause sends pauseContent() to the page and Play sends resumeContent(). The second
            // pause's Back leaves for the lessons view.
            run.Player.Execute("click buttonPause");
            Assert.True(run.Until(() => run.Shows("== OverlayPause") && run.Shows("pauseContent()")));
            run.Player.Execute("click _buttonPlay");
            Assert.True(run.Until(() => !run.Shows("== OverlayPause") && run.Shows("resumeContent()")));
            run.Player.Execute("click buttonPause");
            run.Player.Execute("click _buttonBack");
            Assert.True(run.Until(() => run.Location == "ViewLessons" && !run.Shows("== OverlayPause")));
        }
    }

    /// <summary>From the island, the lesson's node: true when the open-gradable set's panel can be played.</summary>
    static bool Playable(Run run)
    {
        run.Player.Execute("tap LessonNode1");
        Assert.True(run.Until(() => run.Shows("_textLessonTitle: Meet the class")));
        // The interactable flag of the first Button under Panel2 tells whether the open-gradable
        // set can be started. Single throws unless exactly one ActivityPanel is named Panel2.
        bool playable = UnityEngine.Object.FindObjectsOfType<TORLAVAN.Student.View.Components.ActivityPanel>().Single(p => p.name == "Panel2").GetComponentInChildren<UnityEngine.UI.Button>().interactable;
        // The overlay is closed and its close is waited out, so the next call can tap the lesson
        // node again.
        run.Player.Execute("click closeButtonPrefab(Clone)");
        Assert.True(run.Until(() => !run.Shows("== OverlayActivitySelect")));
        return playable;
    }

    [Fact]
    public void ASentOpenGradableAnswerLocksItsSetWhichTheDebugConsoleUnlocksAndLocksAgain()
    {
        using (Run run = Student("b-navio-l1"))
        {
            Open(run, "Panel2");
            run.Player.Execute("click buttonDone");
            Assert.True(run.Until(() => run.Shows("getResults()")));
            // The open-gradable answer goes out with score 0 and a text answer, and the backend
            // then holds one assessment with that text.
            run.Player.Execute(Page("submitAnswers", "{\"activity_id\":\"act-2\",\"score\":0,\"answers\":[{\"id\":\"q1\",\"text\":\"I am Anna\",\"max_score\":5}]}"));
            Assert.True(run.Until(() => run.Shows("_textTitle: Activity sent!")));
            Assert.True(run.Until(() => run.Backend.State.Assessments.Count == 1));
            Assert.Contains("I am Anna", run.Backend.State.Assessments[0].Answers.ToString());
            run.Player.Execute("click _OGControls");
            run.Player.Execute("click buttonPause");
            run.Player.Execute("click _buttonBack");
            Assert.True(run.Until(() => run.Location == "ViewLessons" && run.Shows("[button _buttonIslandSelect]"), 60));
            // Sent, it waits for the teacher's marking.
            Assert.False(Playable(run));
            // Turning ToggleUnlockActivities on makes the sent set playable, and turning it off
            // locks it again; Playable checks each state.
            run.Player.Execute("console ToggleUnlockActivities true");
            Assert.True(Playable(run));
            run.Player.Execute("console ToggleUnlockActivities false");
            Assert.False(Playable(run));
        }
    }

    [Fact]
    public void TheProgressTabShowsTheMedalsEarned()
    {
        using (Run run = Student("b-navio-l1"))
        {
            PlayHello(run);
            run.Player.Execute("click _buttonMenu");
            Assert.True(run.Until(() => run.Location == "ViewLessons" && run.Shows("[button _buttonIslandSelect]"), 60));
            run.Player.Execute("click _buttonIslandSelect");
            Assert.True(run.Until(() => run.Location == "ViewUnits", 60));
            run.Player.Execute("click _buttonSettings");
            run.Player.Execute("click Toggle_Progress");
            Assert.True(run.Until(() => run.Shows("islandNameField: Unit 1: Hello")));
            string progress = run.Player.Execute("show");
            // The green medal earned by PlayHello shows in two forms, as a fraction and as a plain
            // count. The settings toggle is off while Progress is on.
            Assert.Contains("green: 1/2", progress);
            Assert.Contains("green: 1\n", progress);
            Assert.Contains("[toggle Toggle_Settings off]", progress);
        }
    }

    [Fact]
    public void TheProfilesSettingsTabShowsTheVolumesAndResolutionAndItsBadgesTabTheUnitsOneTabOnAtATime()
    {
        using (Run run = Student("b-navio-l1"))
        {
            // Toggle_Settings is clicked twice and is still on, so a second click on the active
            // tab does not turn it off.
            run.Player.Execute("click _button");
            run.Player.Execute("click Toggle_Settings");
            run.Player.Execute("click Toggle_Settings");
            string settings = run.Player.Execute("show");
            Assert.Contains("[toggle Toggle_Settings on]", settings);
            // The settings tab shows effects at 1, music at 0.7 and the current screen mode.
            Assert.Contains("[slider _sliderSFX 1]", settings);
            Assert.Contains("[slider _sliderMusic 0.7]", settings);
            Assert.Contains("_textResolution: 1920x1080@60Hz", settings);
            run.Player.Execute("click Toggle_Badges");
            // The badges tab replaces the settings content and switches Toggle_Settings off.
            Assert.Contains("_textTitle: Unit 1: Hello\n  _textNumber: 1\n  [toggle Toggle_Settings off]", run.Player.Execute("show"));
        }
    }

    [Fact]
    public void TheCourseSelectionSwitchesToTheOtherCourse()
    {
        // Two bundles give two courses. The selection steps from level 1 to level 2 with
        // nextButton, and PlayButton starts it.
        using (Run run = Student("b-navio-l1", "b-navio-l2"))
        {
            Assert.Contains("_courseLabel: Navio Level 1", run.Player.Execute("show"));
            run.Player.Execute("click buttonCourseSelectionOpenDropdown");
            run.Player.Execute("click buttonCourseSelect");
            Assert.True(run.Until(() => run.Shows("CourseNameText: Navio Level 1")));
            run.Player.Execute("click nextButton");
            Assert.True(run.Until(() => run.Shows("CourseNameText: Navio Level 2")));
            run.Player.Execute("click PlayButton");
            // Her first start of this course: its character intro.
            Intro(run);
            Assert.True(run.Until(() => run.Location == "ViewUnits" && run.Shows("_courseLabel: Navio Level 2") && run.Shows("_textName: Unit 1: Again"), 60));
            // CourseProxy's current course changes as well, not only the label.
            Assert.Equal("Navio Level 2", CourseProxy.instance.CurrentCourse.Series);
        }
    }

    [Fact]
    public void TheMusicVolumeIsKeptForTheUserOnANewStart()
    {
        string data;
        using (Run run = Student("b-navio-l1"))
        {
            run.Player.Execute("click _buttonSettings");
            Assert.Contains("[slider musicSlider 0.7]", run.Player.Execute("show"));
            // Typing into a slider sets its value. The new value must survive a new Run on the
            // same data root after a fresh sign-in.
            run.Player.Execute("type musicSlider 0.25");
            run.Player.Execute("click buttonClose");
            Assert.True(run.Until(() => !run.Shows("== OverlayStudentSettings")));
            data = run.DataRoot;
        }
        using (Run run = new Run(dataRoot: data))
        {
            Assert.True(run.SignIn("anna", "anna-pw"));
            Assert.True(run.Until(() => run.Location == "ViewUnits", 60));
            run.Player.Execute("click _buttonSettings");
            // MusicVolume is compared to 3 decimal places. The slider check matches only the
            // prefix 0.2, which any format of 0.25 starts with.
            Assert.Equal(0.25f, AudioProxy.instance.MusicVolume, 3);
            Assert.Contains("[slider musicSlider 0.2", run.Player.Execute("show"));
        }
    }
}
