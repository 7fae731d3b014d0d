using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TORLAVAN.IXVALIN;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Student.Model;
using TORLAVAN.Teacher.View.Dashboard;
using Xunit;

public class Content
{
    /// <summary>Anna, given the course's bundle, signs in; the start runs to its end (past the new-content popup).</summary>
    static Run SignedIn()
    {
        Run run = new Run();
        run.Backend.GiveSubscription("anna", "b-navio-l1");
        Assert.True(run.SignIn("anna", "anna-pw"));
        Assert.True(run.Until(() => run.Shows("[button closePopupButton]"), 60));
        Assert.Contains("Navio Level 1 Student's App", run.Player.Execute("show"));
        run.Player.Execute("click closePopupButton");
        Assert.True(run.Until(() => run.Location != "ViewAppLoad" && run.Location != "ViewLoad"));
        return run;
    }

    /// <summary>The typed command for the player page sending Unity.call({"name": name, "response": response}).</summary>
    static string Page(string name, string response = null)
    {
        return "page Unity.call " + JsonConvert.ToString("{\"name\":\"" + name + "\"" + (response == null ? "" : ",\"response\":" + response) + "}");
    }

    /// <summary>Launches the set as the lesson screen does and answers as the player page does until the activity runs.</summary>
    static void Launch(Run run, string set)
    {
        StudentModuleProxy.instance.LaunchActivity(CourseProxy.instance.CurrentCourse.LookupActivitySets[set], typeof(TORLAVAN.Student.View.ViewActivity));
        Assert.True(run.Until(() => run.Shows("(page calls) main(")));
        run.Player.Execute(Page("rcfLibraryLoaded"));
        Assert.True(run.Until(() => run.Shows("loadActivity(")));
        run.Player.Execute(Page("contentLoaded"));
        Assert.True(run.Until(() => run.Location == "ViewActivity"));
    }

    static string ContentFile(Run run, string path) => Path.Combine(run.DataRoot, "rcf", path);

    [Fact]
    public void TheManifestIsDownloadedAndParsedIntoItsUnitsAndLessons()
    {
        using (Run run = SignedIn())
        {
            Assert.Contains("\"set-1.zip\"", File.ReadAllText(Path.Combine(run.DataRoot, "manifests", "cu-navio-l1.dat")));
            var course = CourseProxy.instance.CurrentCourse;
            Assert.Equal("Navio Level 1", course.Series);
            var lesson = Assert.Single(Assert.Single(course.Units).lessons);
            Assert.Equal("Meet the class", lesson.title);
            Assert.Equal(new[] { "Hello!", "Write about you" }, lesson.activitySets.Select(s => s.Title));
            Assert.Equal(ActivityVO.GradableType.ItemBased, lesson.activitySets[0].Activities[0].gradableType);
            Assert.Equal(ActivityVO.GradableType.OpenGradable, lesson.activitySets[1].Activities[0].gradableType);
            Assert.Equal("content/set-1", Assert.Single(lesson.activitySets[0].Activities[0].rcfContent).RemoteRootPath);
        }
    }

    [Fact]
    public void ThePlayerTheLibraryAndAnActivitysContentAreInstalled()
    {
        using (Run run = SignedIn())
        {
            Assert.True(File.Exists(ContentFile(run, "RCFPlayer/RCFUnityPlayer.html")));
            Assert.True(File.Exists(ContentFile(run, "rcf/1.0/rcf.js")));
            Assert.True(File.Exists(ContentFile(run, "Meta/rcf-1.0.meta")));
            var activity = CourseProxy.instance.CurrentCourse.LookupActivities["act-1"];
            Assert.Equal(0f, RCFProxy.instance.GetStatus(activity.rcfContent));
            bool done = false;
            RCFProxy.instance.EnsureActivityDataIsPresent(activity, null, e => Assert.Fail(e.ToString()), () => done = true);
            Assert.True(run.Until(() => done));
            Assert.Equal(1f, RCFProxy.instance.GetStatus(activity.rcfContent));
            Assert.Contains("Hello!", File.ReadAllText(ContentFile(run, "content/set-1/index.html")));
        }
    }

    [Fact]
    public void ALessonsContentIsDownloadedPausedResumedAndDeleted()
    {
        using (Run run = SignedIn())
        {
            var lesson = CourseProxy.instance.CurrentCourse.Units[0].lessons[0];
            LessonVODownload download = UnitVODownloadProxy.instance.GetDownloadVO(lesson);
            Assert.Equal(DownloadMode.NeedsDownload, download.State);
            download.Start();
            Assert.Equal(DownloadMode.Downloading, download.State);
            download.Pause();
            run.Until(() => false, 2);
            download.UpdateStatus();
            Assert.Equal(DownloadMode.Paused, download.State);
            Assert.False(File.Exists(ContentFile(run, "content/set-2/index.html")));
            download.Start();
            Assert.True(run.Until(() => download.State == DownloadMode.Complete));
            Assert.True(File.Exists(ContentFile(run, "content/set-2/index.html")));
            Assert.True(File.Exists(ContentFile(run, "content/set-1/thumbs/thumb.svg")));
            download.Delete();
            Assert.Equal(DownloadMode.NeedsDownload, download.State);
            Assert.False(File.Exists(ContentFile(run, "content/set-2/index.html")));
        }
    }

    [Fact]
    public void AnActivityIsPlayedScoredStoredAndItsMedalShows()
    {
        using (Run run = SignedIn())
        {
            Launch(run, "set-1");
            Assert.Contains("playItem(\"item-1\")", run.Player.Execute("show"));
            run.Player.Execute("click buttonDone");
            Assert.True(run.Until(() => run.Shows("getResults()")));
            run.Player.Execute(Page("checkedAnswersItemBased", "{\"item\":\"item-1\",\"answers\":{\"activity_id\":\"act-1\",\"score\":1}}"));
            run.Player.Execute(Page("submitAnswers", "{\"activity_id\":\"act-1\",\"score\":1}"));
            Assert.True(run.Until(() => run.Shows("== OverlayResults")));
            Assert.Contains("_textScoreProgress: 1/1", run.Player.Execute("show"));
            var set = CourseProxy.instance.CurrentCourse.LookupActivitySets["set-1"];
            var stored = run.Backend.State.ProgressOf("u-anna", "cu-navio-l1");
            Assert.True(run.Until(() => stored["results"]["set-1"] != null));
            Assert.Equal(1, (int)stored["results"]["set-1"]["highScore"]);
            Assert.Equal("green", (string)Assert.Single(stored["medals"])["tag"]);
            // Continue: the next set of the lesson plays in a new activity scene.
            run.Player.Execute("click _buttonContinue");
            Assert.True(run.Until(() => UnityEngine.Object.FindObjectsOfType<RCFActivitySetController>().SingleOrDefault()?.Data?.ActivitySet.ActivitySetID == "set-2"));
            // The progress as a new machine would have it: from the backend alone.
            File.Delete(ContentFile(run, "Student/u-annacu-navio-l1.dat"));
            bool loaded = false;
            StudentProgressProxy.instance.LoadProgress(ok => loaded = ok);
            Assert.True(run.Until(() => loaded));
            Assert.Equal(Medal.Green, StudentProgressProxy.instance.GetCurrentMedal(set));
            Assert.Equal(1, StudentProgressProxy.instance.GetCurrentHighscore(set));
        }
    }

    [Fact]
    public void AnOpenGradableAnswerIsSubmittedAndLocksItsSetUntilMarked()
    {
        using (Run run = SignedIn())
        {
            var set = CourseProxy.instance.CurrentCourse.LookupActivitySets["set-2"];
            Assert.False(StudentProgressProxy.instance.IsActivityLocked(set));
            Launch(run, "set-2");
            run.Player.Execute("click buttonDone");
            Assert.True(run.Until(() => run.Shows("getResults()")));
            run.Player.Execute(Page("submitAnswers", "{\"activity_id\":\"act-2\",\"score\":0,\"answers\":[{\"id\":\"q1\",\"text\":\"I am Anna\"}]}"));
            Assert.True(run.Until(() => run.Shows("== OverlayResults")));
            Assert.True(run.Until(() => run.Backend.State.Assessments.Count == 1));
            Assert.Contains("I am Anna", run.Backend.State.Assessments[0].Answers.ToString());
            Assert.True(StudentProgressProxy.instance.IsActivityLocked(set));
        }
    }

    [Fact]
    public void AFailedContentDownloadShowsTheErrorAndRetrySucceeds()
    {
        using (Run run = SignedIn())
        {
            string package = Path.Combine(Backend.BackendServer.Home, "Cdn", "content", "set-1", "set-1");
            StudentModuleProxy.instance.LaunchActivity(CourseProxy.instance.CurrentCourse.LookupActivitySets["set-1"], typeof(TORLAVAN.Student.View.ViewActivity));
            Assert.True(run.Until(() => run.Shows("(page calls) main(")));
            Directory.Move(package, package + ".away");
            try
            {
                run.Player.Execute(Page("rcfLibraryLoaded"));
                Assert.True(run.Until(() => run.Shows("== ViewError")));
                Assert.Contains("buttonTexts0: Retry", run.Player.Execute("show"));
                Assert.DoesNotContain("loadActivity(", run.Player.Execute("show"));
            }
            finally
            {
                Directory.Move(package + ".away", package);
            }
            run.Player.Execute("click buttons0");
            Assert.True(run.Until(() => run.Shows("loadActivity("), 5));
            Assert.False(run.Shows("== ViewError"));
        }
    }
}
