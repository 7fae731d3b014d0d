using System.Linq;
using Newtonsoft.Json;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Classroom.View.Components;
using TORLAVAN.IXVALIN;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

/// <summary>Issue #10: classroom mode.</summary>
public class Classroom
{
    readonly ITestOutputHelper output;
    public Classroom(ITestOutputHelper output) { this.output = output; }

    static string Page(string name) => "page Unity.call " + JsonConvert.ToString("{\"name\":\"" + name + "\"}");

    /// <summary>Tom signs in, picks Class 1A, Teach Lessons, downloads lesson 1 and plays it: its first activity runs.</summary>
    static Run Teach()
    {
        Run run = new Run();
        run.Backend.GiveSubscription("tom", "b-navio-l1");
        Assert.True(run.SignIn("tom", "tom-pw"));
        run.Player.Execute("click closePopupButton");
        run.Player.Execute("click buttonSelect");
        run.Player.Execute("click _buttonTeachLessons");
        run.Player.Execute("click startLessonButton");
        Assert.True(run.Until(() => run.Shows("[button downloadedIcon]")));
        run.Player.Execute("click startLessonButton");
        Assert.True(run.Until(() => run.Shows("(page calls) main(")));
        run.Player.Execute(Page("rcfLibraryLoaded"));
        Loaded(run, "set-1");
        return run;
    }

    /// <summary>The page loads the set's activity; the loading overlay closes.</summary>
    static void Loaded(Run run, string set)
    {
        Assert.True(run.Until(() => run.Shows("loadActivity(") && Object.FindObjectOfType<RCFActivitySetController>().Data?.ActivitySet.ActivitySetID == set));
        run.Player.Execute(Page("contentLoaded"));
        Assert.True(run.Until(() => !run.Shows("== OverlayLoadActivityTeacher")));
    }

    [Fact]
    public void ScratchFilter()
    {
        using (Run run = Teach())
        {
            run.Player.Execute("click toolFilter");
            run.Player.Execute("wait 0.5");
            output.WriteLine(run.Player.Execute("show"));
            run.Player.Execute("click Workbook");
            output.WriteLine(run.Player.Execute("show"));
            run.Player.Execute("click closeButon");
            Loaded(run, "set-2");
            output.WriteLine(run.Player.Execute("show"));
            run.Player.Execute("click toolUnits");
            run.Player.Execute("wait 3");
            output.WriteLine(run.Player.Execute("show"));
            run.Player.Execute("click startLessonButton");
            run.Player.Execute("wait 3");
            output.WriteLine(run.Player.Execute("show"));
            output.WriteLine(string.Join("\n", run.Log.Where(l => !l.StartsWith("Log "))));
        }
    }

    [Fact]
    public void ScratchRewards()
    {
        using (Run run = Teach())
        {
            run.Player.Execute("click toolRewards");
            run.Player.Execute("wait 0.5");
            output.WriteLine(run.Player.Execute("show"));
            var card = Object.FindObjectsOfType<PlayerCard>().First();
            ExecuteEvents.Execute(card.Button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            run.Player.Execute("click tabRewards");
            run.Player.Execute("wait 0.5");
            output.WriteLine(run.Player.Execute("show"));
            output.WriteLine(string.Join("\n", run.Log.Where(l => !l.StartsWith("Log "))));
        }
    }

    [Fact]
    public void Scratch()
    {
        using (Run run = Teach())
        {
            output.WriteLine(run.Player.Execute("show"));
            run.Player.Execute("click buttonNextActivity");
            Loaded(run, "set-2");
            run.Player.Execute("click buttonCarouselToggle");
            run.Player.Execute("wait 0.5");
            run.Player.Execute("click buttonPreviousActivity");
            output.WriteLine(run.Player.Execute("show"));
            run.Player.Execute("click buttonCarouselToggle");
            run.Player.Execute("wait 2");
            output.WriteLine(run.Player.Execute("show"));
            output.WriteLine(string.Join("\n", run.Log.Where(l => !l.StartsWith("Log "))));
        }
    }
}
