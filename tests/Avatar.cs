using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TORLAVAN;
using TORLAVAN.Model;
using TORLAVAN.UMA;
using Xunit;

public class Avatar
{
    /// <summary>
    /// The student (anna, or ben, whose progress the seed holds), given the course until end, signs in and passes the
    /// character intro, picking the guide (Jet or Masie): the units view opens.
    /// </summary>
    static Run Started(string user = "anna", System.DateTime? end = null, string guide = "Jet")
    {
        Run run = new Run();
        try
        {
            run.Backend.GiveSubscription(user, "b-navio-l1", System.DateTime.Now.AddMinutes(-1), end ?? System.DateTime.Now.AddDays(365));
            Assert.True(run.SignIn(user, user + "-pw"));
            Assert.True(run.Until(() => run.Shows("[button closePopupButton]"), 60));
            run.Player.Execute("click closePopupButton");
            Students.Intro(run, guide);
            Assert.True(run.Until(() => run.Location == "ViewUnits" && run.Shows("_textName: Unit 1: Hello")));
            // The camera brings the unit's island into focus.
            run.Player.Execute("wait 2");
            return run;
        }
        catch
        {
            run.Dispose();
            throw;
        }
    }

    static JObject PlayerData(Run run, string user = "anna") => (JObject)run.Backend.State.ProgressOf("u-" + user, "cu-navio-l1")["playerData"];

    /// <summary>From the units view: the profile badge (it opens on its avatar tab), then the avatar editor with its item categories.</summary>
    static void OpenEditor(Run run)
    {
        run.Player.Execute("click _button");
        Assert.True(run.Until(() => run.Shows("[toggle Toggle_Avatar on]") && run.Shows("[toggle buttonJet")));
        run.Player.Execute("wait 0.2");
        run.Player.Execute("click buttonAvatarEditing");
        Assert.True(run.Until(() => run.Location == "ViewAvatarEditor" && run.Shows("[toggle Toggle_Hats")));
    }

    /// <summary>The editor's item category, then its (only) item.</summary>
    static void Pick(Run run, string category)
    {
        run.Player.Execute("click Toggle_" + category);
        run.Player.Execute("wait 0.1");
        run.Player.Execute("click _button");
    }

    [Fact]
    public void TheGuidePickedInTheCharacterIntroIsSavedWithTheAvatar()
    {
        using (Run run = Started())
        {
            Assert.Equal(CharacterGuide.Jet, StudentProxy.instance.CurrentStudent.guide);
            Assert.True(run.Until(() => PlayerData(run) != null));
            Assert.Equal(((int)CharacterGuide.Jet).ToString(), (string)PlayerData(run)["guide"]);
            Assert.StartsWith("{_time_:", (string)PlayerData(run)["avatar"][0]);

            // In the profile she changes the guide and leaves the tab, then changes it back: each change is saved.
            run.Player.Execute("click _button");
            Assert.True(run.Until(() => run.Shows("[toggle buttonJet on]")));
            foreach (string guide in new[] { "Maisie", "Jet" })
            {
                run.Player.Execute("click button" + guide);
                run.Player.Execute("click Toggle_Settings");
                Assert.True(run.Until(() => (string)PlayerData(run)["guide"] == ((int)(guide == "Jet" ? CharacterGuide.Jet : CharacterGuide.Maise)).ToString()));
                run.Player.Execute("click Toggle_Avatar");
            }
        }
    }

    [Fact]
    public void TheAvatarItsGuideAndTheHairAfterARefusedHatAreSavedAndComeBackFromTheServerAfterANewStart()
    {
        string dataRoot;
        CharacterGender gender;
        using (Run run = Started(guide: "Masie"))
        {
            dataRoot = run.DataRoot;
            OpenEditor(run);
            gender = StudentProxy.instance.AvatarRecipe.gender == CharacterGender.Boy ? CharacterGender.Girl : CharacterGender.Boy;
            string button = gender == CharacterGender.Girl ? "buttonFemale" : "buttonMale";
            // A second click leaves the gender on; of each toggle group one is on.
            run.Player.Execute("click " + button);
            run.Player.Execute("click " + button);
            run.Player.Execute("click Toggle_SkinTone3");
            string editor = run.Player.Execute("show");
            Assert.Contains("[toggle " + button + " on]", editor);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(editor, @"\[toggle (button(Male|Female)|Toggle_SkinTone\d) on\]").Count);
            // A hat refused for want of points is taken off again.
            Pick(run, "Hats");
            run.Player.Execute("click notEnoughPopupPrefab(Clone)/confirmButton");
            Pick(run, "Tops");
            run.Player.Execute("click confirmButton");
            Assert.True(run.Until(() => run.Location == "ViewUnits"));
        }
        // A new start on this machine, without the local avatar copy: the avatar comes from the server.
        Directory.Delete(Path.Combine(dataRoot, "AvatarCache"), true);
        using (Run run = new Run(dataRoot: dataRoot))
        {
            Assert.True(run.SignIn("anna", "anna-pw"));
            Assert.True(run.Until(() => run.Location == "ViewUnits"));
            UMACharacterRecipe recipe = StudentProxy.instance.AvatarRecipe;
            Assert.Equal(gender, recipe.gender);
            Assert.Equal(new byte[] { 141, 85, 36 }, new[] { recipe.skinColour.r, recipe.skinColour.g, recipe.skinColour.b });
            Assert.Contains(recipe.slots, s => s.itemCategory == UMAItemCategory.Tops && s.data.slotName == "Top01");
            Assert.Equal(CharacterGuide.Maise, StudentProxy.instance.guide);
            Assert.All(recipe.slots, s => Assert.True(s.enabled));
        }
    }

    [Fact]
    public void AnItemIsBoughtForItsPriceAndRefusedWithTooFewPointsOfflineOrOnceTheSubscriptionEnds()
    {
        // Ben earned 75 craft points, a green medal's worth, earlier: the server holds them. His subscription ends in 10 s.
        System.DateTime end = System.DateTime.Now.AddSeconds(10);
        using (Run run = Started("ben", end))
        {
            JToken purchased = run.Backend.State.ProgressOf("u-ben", "cu-navio-l1")["purchased"];
            OpenEditor(run);
            // The course's two green medals (150 points) spread over the items' cost factors: the hat (10 of 60) costs 25.
            Pick(run, "Hats");
            Assert.Contains("makePointsField: 25?", run.Player.Execute("show"));
            // The app's own save of its balance fails: the server takes the price itself.
            run.Backend.FailRoute("saveplayerdata", 100);
            run.Player.Execute("click confirmPopupPrefab(Clone)/confirmButton");
            Assert.True(run.Until(() => ItemProxy.instance.CraftPoints == 50));
            Assert.Equal(new JArray("hat_01"), purchased);
            Assert.Equal(50, (int)PlayerData(run, "ben")["currency"]);
            Assert.Contains(ItemProxy.instance.GetAllOwnedItems(), i => i.id == "HAT_01");
            // The shoes (30 of 60) cost 75: too many.
            Pick(run, "Shoes");
            Assert.Equal("", run.Player.Execute("click notEnoughPopupPrefab(Clone)/confirmButton"));
            // The glasses (20 of 60) cost 50, but the server's health check fails: the offline popup.
            run.Backend.FailRoute("healthcheck", 1);
            Pick(run, "Glasses");
            run.Player.Execute("click confirmPopupPrefab(Clone)/confirmButton");
            Assert.Equal("", run.Player.Execute("click notOnlinePopupPrefab(Clone)/confirmButton"));
            // Once his subscription has ended the server refuses them, though the app's own check lets them through.
            run.Until(() => System.DateTime.Now > end, 9000);
            Pick(run, "Glasses");
            run.Player.Execute("click confirmPopupPrefab(Clone)/confirmButton");
            Assert.True(run.Until(() => run.Shows("errorTitleText: Access denied"), 600));
            Assert.Equal(50, ItemProxy.instance.CraftPoints);
            Assert.Equal(new JArray("hat_01"), purchased);
        }
    }

    [Fact]
    public void ThePlayerWalksToALessonNodeAndItsLessonsOpen()
    {
        using (Run run = Started())
        {
            run.Player.Execute("click _buttonPlay");
            Assert.True(run.Until(() => run.Location == "ViewLessons" && run.Shows("[button _buttonMap]")));
            // Once the camera has settled behind the player, a tap on the node.
            run.Player.Execute("wait 3");
            run.Player.Execute("tap LessonNode1");
            Assert.True(run.Until(() => run.Shows("== OverlayActivitySelect")));
            Assert.Contains("_textLessonTitle: Meet the class", run.Player.Execute("show"));
            var island = UnityEngine.Object.FindFirstObjectByType<TORLAVAN.Islands.IslandSceneController>();
            Assert.Equal("lesson-1", island.selectedNode.Lesson.lessonID);
            Assert.True(UnityEngine.Vector3.Distance(island.player.transform.position, island.selectedNode.transform.position) < 0.1f);
        }
    }

    [Fact]
    public void AFinishedIslandPlaysItsOutroAndMovesOnToTheUnits()
    {
        // Ben completed both activity sets of the unit's lesson earlier.
        using (Run run = Started("ben"))
        {
            run.Player.Execute("click _buttonPlay");
            Assert.True(run.Until(() => run.Location == "ViewLessons" && run.Shows("[button nextUnitButton] \"Finish!\"")));
            Assert.NotNull(UnityEngine.GameObject.Find("OutroIsland1(Clone)"));
            run.Player.Execute("click nextUnitButton");
            Assert.True(run.Until(() => run.Shows("== OverlayTransition")));
            Assert.True(run.Until(() => run.Location == "ViewUnits"));
            Assert.Null(UnityEngine.GameObject.Find("OutroIsland1(Clone)"));
        }
    }
}
