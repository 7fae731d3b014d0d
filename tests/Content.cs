/*
 * Signs Anna in once and checks each stage of the content start: the manifest file saved under the
 * data folder, the course model parsed from it and the activity player files installed under
 * DataRoot/rcf.
 */
using System.IO;
using System.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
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
        // The start has ended once the location is neither of the loading views.
        Assert.True(run.Until(() => run.Location != "ViewAppLoad" && run.Location != "ViewLoad"));
        return run;
    }

    /// <summary>
    /// The path is relative to the rcf folder: "rcf/1.0/rcf.js" gives DataRoot/rcf/rcf/1.0/rcf.js.
    /// </summary>
    static string ContentFile(Run run, string path) => Path.Combine(run.DataRoot, "rcf", path);

    [Fact]
    public void TheManifestIsDownloadedAndParsedAndThePlayerAndItsLibraryInstalled()
    {
        using (Run run = SignedIn())
        {
            Assert.Contains("\"set-1.zip\"", File.ReadAllText(Path.Combine(run.DataRoot, "manifests", "cu-navio-l1.dat")));
            var course = CourseProxy.instance.CurrentCourse;
            Assert.Equal("Navio Level 1", course.Series);
            // Assert.Single returns the only element and fails unless the course has one unit and
            // that unit one lesson.
            var lesson = Assert.Single(Assert.Single(course.Units).lessons);
            Assert.Equal("Meet the class", lesson.title);
            Assert.Equal(new[] { "Hello!", "Write about you" }, lesson.activitySets.Select(s => s.Title));
            Assert.Equal(ActivityVO.GradableType.ItemBased, lesson.activitySets[0].Activities[0].gradableType);
            Assert.Equal(ActivityVO.GradableType.OpenGradable, lesson.activitySets[1].Activities[0].gradableType);
            Assert.Equal("content/set-1", Assert.Single(lesson.activitySets[0].Activities[0].rcfContent).RemoteRootPath);
            Assert.True(File.Exists(ContentFile(run, "RCFPlayer/RCFUnityPlayer.html")));
            Assert.True(File.Exists(ContentFile(run, "rcf/1.0/rcf.js")));
            Assert.True(File.Exists(ContentFile(run, "Meta/rcf-1.0.meta")));
        }
    }
}
