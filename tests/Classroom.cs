/*
 * Tests classroom mode end to end by typing commands into the Player and reading its "show" text
 * dump. Teach signs a teacher in, downloads lesson 1 and plays its first set. Play and Loaded act
 * as the embedded activity page: each waits for a call the app makes to the page, then sends back
 * the Unity.call message the app waits for. Press and Card click a pupil or carousel card's button
 * with a pointer event instead of a typed command. Some tests end by reading the backend's saved
 * progress.
 */
using System.Linq;
using Newtonsoft.Json;
using TORLAVAN.Classroom.View.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Classroom mode.</summary>
public class Classroom
{
    /// <summary>
    /// Quotes the JSON object as a JSON string, so Page("contentLoaded") gives page Unity.call
    /// "{\"name\":\"contentLoaded\"}".
    /// </summary>
    static string Page(string name) => "page Unity.call " + JsonConvert.ToString("{\"name\":\"" + name + "\"}");

    /// <summary>Tom signs in, picks Class 1A, Teach lessons, downloads lesson 1 and plays it; its first activity runs.</summary>
    internal static Run Teach()
    {
        Run run = new Run();
        run.Backend.GiveSubscription("tom", "b-navio-l1");
        Assert.True(run.SignIn("tom", "tom-pw"));
        // In order these close the popup, pick the class, open Teach lessons and press start,
        // which downloads lesson 1; Play then presses start again to play it.
        foreach (string button in new[] { "closePopupButton", "buttonSelect", "_buttonTeachLessons", "startLessonButton" })
            run.Player.Execute("click " + button);
        Assert.True(run.Until(() => run.Shows("[button downloadedIcon]")));
        Play(run, "set-1");
        return run;
    }

    /// <summary>The lesson plans' play button: the activity player's page starts and the set's activity runs.</summary>
    static void Play(Run run, string set)
    {
        run.Player.Execute("click startLessonButton");
        // The page is ready once the app has called its main( function.
        Assert.True(run.Until(() => run.Shows("(page calls) main(")));
        run.Player.Execute(Page("rcfLibraryLoaded"));
        Loaded(run, set);
    }

    /// <summary>The page loads the set's activity as asked and tells it has loaded; the loading overlay closes and the tools come back.</summary>
    static void Loaded(Run run, string set)
    {
        // Flattens the recorded calls of every browser and takes the last loadActivity one; its
        // second argument must be "content/" plus the set, and the ?. turns "no such call yet"
        // into a false condition.
        Assert.True(run.Until(() => Object.FindObjectsOfType<ZenFulcrum.v3.EmbeddedBrowser.Browser>().SelectMany(b => b.FunctionCalls)
            .LastOrDefault(c => c.Key == "loadActivity").Value?[1].Value as string == "content/" + set));
        run.Player.Execute(Page("contentLoaded"));
        // Both must hold: the loading overlay has gone and the units tool is no longer disabled.
        Assert.True(run.Until(() => !run.Shows("== OverlayLoadActivityTeacher") && !run.Shows("[button toolUnits] (disabled)")));
    }

    static void Press(Component card)
    {
        // Sends a pointer click to the first Button found on the card or its children.
        Run.Press(card.GetComponentInChildren<Button>().gameObject);
    }

    /// <summary>
    /// FindObjectsOfType skips inactive objects, so only cards on the screen in view count; Single
    /// fails the test when none or more than one shown card has that first name.
    /// </summary>
    static PlayerCard Card(string firstName) => Object.FindObjectsOfType<PlayerCard>().Single(c => c.Student.firstName == firstName);

    [Fact]
    public void ATeacherStepsThroughTheLessonWithTheBarAndTheCarousel()
    {
        using (Run run = Teach())
        {
            string screen = run.Player.Execute("show");
            // The dump is matched with its exact newlines and two-space indents, so a change in
            // the order of these fields fails the assertion.
            Assert.Contains("textCurrentSlide: 1\n  textNumSlides: 2\n  textActivityName: Meet the class: Hello!\n  [button buttonNextActivity]\n  [button button]\n  lessonNameText: Hello!", screen);
            Assert.Contains("lessonNameText: Write about you", screen);
            run.Player.Execute("click buttonNextActivity");
            Loaded(run, "set-2");
            screen = run.Player.Execute("show");
            Assert.Contains("textCurrentSlide: 2\n  textNumSlides: 2\n  textActivityName: Meet the class: Write about you\n  [button buttonPreviousActivity]", screen);

            // With the carousel up the arrows only browse; closing it goes to the browsed activity.
            run.Player.Execute("click buttonCarouselToggle");
            // Each "wait 0.5" runs the Player half a second before the next command.
            run.Player.Execute("wait 0.5");
            run.Player.Execute("click buttonPreviousActivity");
            Assert.Contains("textCurrentSlide: 1\n  textNumSlides: 2\n  textActivityName: Meet the class: Hello!", run.Player.Execute("show"));
            run.Player.Execute("click buttonCarouselToggle");
            // Closing the carousel after browsing back to slide 1 loads set-1 for real.
            Loaded(run, "set-1");
            run.Player.Execute("wait 0.5");
            run.Player.Execute("click buttonCarouselToggle");
            run.Player.Execute("wait 0.5");
            // Index 1 is the second card, which is why set-2 loads next.
            Press(Object.FindObjectsOfType<CarouselCard>().Single(c => c.Index == 1));
            Loaded(run, "set-2");
            Assert.Contains("textCurrentSlide: 2", run.Player.Execute("show"));

            run.Player.Execute("click toolUnits");
            Assert.True(run.Until(() => run.Location == "ViewLessonPlans"));
        }
    }

    [Fact]
    public void AFilterHidesActivitiesIsKeptForTheLessonAndFallsBackToAllWithItsLastFilterOff()
    {
        using (Run run = Teach())
        {
            run.Player.Execute("click toolFilter");
            Assert.True(run.Until(() => run.Shows("[toggle All on]")));
            Assert.Contains("[toggle All on] \"All\"\n  [toggle toggle off]\n  [toggle Activity Book off] \"Activity Book\"\n  [toggle toggle off]\n  [toggle Workbook off] \"Workbook\"", run.Player.Execute("show"));
            // The count before the click limits the check to new hits, and Assert.Single requires
            // exactly one filter event among them.
            int hits = Analytics.AnalyticsCache.Hits.Count;
            run.Player.Execute("click Workbook");
            Assert.Single(Analytics.AnalyticsCache.Hits.Skip(hits), h => h.kind == "event" && Equals(h.fields["label"], "Tap and Teach Filter"));
            string screen = run.Player.Execute("show");
            Assert.Contains("bottomCountText: 1 filtered activities", screen);
            Assert.DoesNotContain("labelText: Hello!", screen);
            Assert.Contains("labelText: Write about you", screen);
            // Closed, the filter leaves the Workbook set alone, and the lesson moves to it.
            run.Player.Execute("click closeButon");
            Loaded(run, "set-2");
            // With the Workbook filter on, the lesson has one slide, set-2.
            Assert.Contains("textCurrentSlide: 1\n  textNumSlides: 1\n  textActivityName: Meet the class: Write about you", run.Player.Execute("show"));

            run.Player.Execute("click toolUnits");
            Assert.True(run.Until(() => run.Location == "ViewLessonPlans"));
            // The filter outlives leaving the lesson: playing it again loads set-2 straight away.
            Play(run, "set-2");
            Assert.Contains("textCurrentSlide: 1\n  textNumSlides: 1\n  textActivityName: Meet the class: Write about you", run.Player.Execute("show"));
            // Its last filter off, the filter falls back to All: both activities and no count.
            run.Player.Execute("click toolFilter");
            // The filter view reopens with its count, showing the Workbook filter is still on.
            Assert.True(run.Until(() => run.Shows("bottomCountText: 1 filtered activities")));
            run.Player.Execute("click Workbook");
            screen = run.Player.Execute("show");
            Assert.Contains("[toggle All on]", screen);
            Assert.Contains("labelText: Hello!", screen);
            Assert.DoesNotContain("bottomCountText", screen);
        }
    }

    [Fact]
    public void ARollCallRegistersPupilsWhoAreGivenPointsAndMadeIntoTeams()
    {
        using (Run run = Teach())
        {
            run.Player.Execute("click toolRewards");
            Assert.Contains("FullNameText0: Anna / Smith", run.Player.Execute("show"));
            Assert.Contains("textStudentsPresent: Students present: 2 of 2", run.Player.Execute("show"));
            Press(Card("Ben"));
            Assert.Contains("textStudentsPresent: Students present: 1 of 2", run.Player.Execute("show"));

            // Ben is away: only Anna is on the rewards screen.
            run.Player.Execute("click tabRewards");
            run.Player.Execute("click selectClassButton");
            run.Player.Execute("click Reward");
            run.Player.Execute("click Reward");
            string screen = run.Player.Execute("show");
            Assert.Contains("FullNameText0: Anna / Smith\n  rewardValue: 10", screen);
            Assert.DoesNotContain("Ben", screen);

            // He comes in late; the register keeps Anna's mark, then the class splits into two teams.
            run.Player.Execute("click tabRegister");
            Assert.Contains("textStudentsPresent: Students present: 1 of 2", run.Player.Execute("show"));
            Press(Card("Ben"));
            run.Player.Execute("click tabRewards");
            run.Player.Execute("click teams2");
            // Only the active team containers, sorted by name so the first team is compared first;
            // each must hold exactly one card.
            var teams = Object.FindObjectsOfType<TeamPlayerCardContainer>().Where(t => t.gameObject.activeInHierarchy).OrderBy(t => t.name).ToList();
            Assert.Equal(new[] { "Anna", "Ben" }, teams.Select(t => t.Cards.Single().Student.firstName));
            Press(Card("Ben"));
            run.Player.Execute("click Punish");
            Assert.Contains("FullNameText0: Ben / Jones\n  rewardValue: -5", run.Player.Execute("show"));

            run.Player.Execute("click closeButton");
            Assert.True(run.Until(() => !run.Shows("== OverlayStudentManagement")));
            string given = null;
            Assert.True(run.Until(() =>
            {
                // Read inside Backend.Edit on every poll: each pupil's reward values are joined
                // with no separator and the pupils with a comma, so "10,-5" means Anna holds one
                // reward worth 10 and Ben one worth -5.
                run.Backend.Edit(s => given = string.Join(",", new[] { "u-anna", "u-ben" }.Select(u => string.Join("", s.ProgressOf(u, "cu-navio-l1")["rewards"].Select(r => (string)r["value"])))));
                return given == "10,-5";
            }));
        }
    }

    [Fact]
    public void AStudentOpensHerClassroomBookFromTheUnitsDropdownAndPlaysItsLesson()
    {
        using (Run run = Students.Student("b-navio-l1"))
        {
            run.Player.Execute("click buttonDigitalBookOpenDropdown");
            run.Player.Execute("click dropdownDigitalBookButtonPrefab(Clone)");
            Assert.True(run.Until(() => run.Location == "ViewLessonPlansStudent" && run.Shows("title: Activity Book") && run.Shows("[button notDownloadedIcon]")));
            // The lesson's book pages and thumbnails are not fetched yet: the first press downloads them.
            run.Player.Execute("click startLessonButton");
            Assert.True(run.Until(() => run.Shows("[button downloadedIcon]")));
            // The lesson is downloaded now, so this press plays it.
            Play(run, "set-1");
            Assert.Contains("== OverlayControlbarStudent\n  textCurrentSlide: 1\n  textNumSlides: 1\n  textActivityName: Meet the class: Hello!", run.Player.Execute("show"));
        }
    }

    [Fact]
    public void RewardsGivenInClassAreCollectedByTheStudentOnHerNextStart()
    {
        string machine;
        using (Run run = Teach())
        {
            // Kept so the second run starts on the same machine's data folder.
            machine = run.DataRoot;
            foreach (string button in new[] { "toolRewards", "tabRewards", "selectClassButton", "Reward", "closeButton" })
                run.Player.Execute("click " + button);
            // Waits until the server holds Anna's reward before quitting, so the next start has
            // one to collect.
            Assert.True(run.Until(() => run.Backend.State.ProgressOf("u-anna", "cu-navio-l1")["rewards"].Any()));
        }
        using (Run run = new Run(dataRoot: machine))
        {
            run.Backend.GiveSubscription("anna", "b-navio-l1");
            Assert.True(run.SignIn("anna", "anna-pw"));
            run.Player.Execute("click closePopupButton");
            // Her first start: she makes her avatar and picks Jet as her guide.
            Students.Intro(run);
            // The first start gets up to 60 s before the reward popup must show.
            Assert.True(run.Until(() => run.Shows("pointsField: +5"), 60));
            // The popup counts her badge's points up.
            Assert.True(run.Until(() => run.Shows("_textCount: 5")));
            Assert.Equal(5, TORLAVAN.Model.ItemProxy.instance.CraftPoints);
            // The reward is marked collected on the server, so it is not given again.
            Assert.True((bool)run.Backend.State.ProgressOf("u-anna", "cu-navio-l1")["rewards"].Single()["collected"]);
        }
    }
}
