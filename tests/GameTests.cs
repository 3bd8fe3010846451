/*
 * Drives the example Scene through text commands and checks the game's state, the panels shown,
 * the printed ad and sound lines, and what is saved. Each test points persistentDataPath at its
 * own temporary folder and captures Console output in its constructor. Start resets the
 * controller's static singleton state before building a Scene, and Dispose shuts the player loop
 * down and deletes the folder. Restart quits and starts again over the same folder, so saved files
 * and prefs carry over as they would between two runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

// The scripts keep static state (the one controller), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the example's scene; each test starts as a newly started program would, with a fresh
/// data folder.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// A fresh, empty folder for each test, so no test sees another's saves or prefs.
    /// </summary>
    readonly string data = Directory.CreateTempSubdirectory().FullName;
    readonly StringWriter output = new StringWriter();
    /// <summary>
    /// The 12-toy catalogue that the example host also loads.
    /// </summary>
    static readonly string catalogue = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "toys.json"));
    Scene scene;
    ToyController game => scene.controller;

    public GameTests()
    {
        // The ad stub, AudioSource and Application.OpenURL print lines, and the tests read those
        // lines back from here.
        Console.SetOut(output);
        Application.persistentDataPath = data;
        // On by default so the editor-key test can switch it off and on again itself.
        Application.isEditor = true;
    }

    public void Dispose()
    {
        // Destroys every object, so the next test's controller is the only one; without this,
        // leftover scripts would keep running in later frames.
        PlayerLoop.Shutdown();
        Directory.Delete(data, true);
    }

    void Start(string toys = null)
    {
        // Both the private static flag and the instance must be cleared, or the new controller
        // would be treated as a second one and destroyed.
        typeof(ToyController).GetField("spawned", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        ToyController.instance = null;
        scene = new Scene(toys ?? catalogue);
    }

    void Restart()
    {
        // Quitting shuts the loop down the way ending the program does, so anything the game saves
        // on the way out is written before the new start.
        scene.Do("quit");
        Start();
    }

    void Do(params string[] commands)
    {
        foreach (string c in commands) scene.Do(c);
    }

    /// <summary>
    /// Seven taps reveal a toy: five crack stages, the sixth shows the crack overlay, and the
    /// seventh opens the toy, as the tap test traces.
    /// </summary>
    void RevealFirstToy() => Do(Enumerable.Repeat("tap Egg", 7).ToArray());

    /// <summary>
    /// Throws if fewer than n active objects match the path.
    /// </summary>
    Image Image(string path, int n = 1) => scene.Active(path).ElementAt(n - 1).GetComponent<Image>();

    /// <summary>
    /// Sprite names of the enabled images only, in hierarchy order.
    /// </summary>
    string[] Shown(string path) => scene.Active(path).Select(g => g.GetComponent<Image>()).Where(i => i.enabled).Select(i => i.sprite.name).ToArray();

    /// <summary>
    /// Sound lines in the order they were played.
    /// </summary>
    string[] Sounds() => output.ToString().Split('\n').Where(l => l.StartsWith("sound: ")).ToArray();

    [Fact]
    public void StartUpLoadsTheCatalogueShowsTheBannerAndStartsARound()
    {
        Start();
        // toys.json holds 12 toys.
        Assert.Equal(12, game.toyGameData.GetLenght());
        Assert.Contains("ad: banner YOUR_BANNER_AD_UNIT_ID shown", output.ToString());
        Assert.Equal(15, scene.Active("Slot").Count());
        Assert.All(game.gameToys, g => Assert.Equal(g.gameToy.themeEgg, g.gameImage.sprite.name));
        // Only the first slot is taken as the current target when the round starts.
        Assert.Equal(new[] { true }.Concat(Enumerable.Repeat(false, 14)), game.gameToys.Select(g => g.openedGameToy));
        Assert.Equal(game.gameToys[0].gameToy.toyName, Image("Toy").sprite.name);
        Assert.Equal(game.gameToys[0].gameToy.themeEgg, Image("Egg").sprite.name);
    }

    [Fact]
    public void TheSavedFileComesBeforeTheCatalogueAndTheOldFileIsMergedOnceByName()
    {
        ToyData saved = JsonUtility.FromJson<ToyData>(catalogue), old = new ToyData();
        // The saved file in the Data folder marks Cats-2; the old file at the top of the folder
        // marks Dogs-1 and a name that the catalogue lacks.
        saved.GetToyByName("Cats-2").toyOpened = true;
        DataStorage.SaveToFile(saved, StorageMethod.JSON);
        old.AddToy(new Toy { toyName = "Dogs-1", toyOpened = true });
        old.AddToy(new Toy { toyName = "Gone-1", toyOpened = true });
        File.WriteAllText(Path.Combine(data, "data.json"), JsonUtility.ToJson(old));
        Start();
        // The unknown name is dropped, the two opened toys come back in catalogue order, and the
        // old file is deleted, so the merge happens only once.
        Assert.Equal(new[] { "Cats-2", "Dogs-1" }, game.toyGameData.GetOpenedToys(true).Select(t => t.toyName));
        Assert.False(File.Exists(Path.Combine(data, "data.json")));
    }

    [Fact]
    public void TapsCrackTheEggThenShowTheOverlayThenRevealTheToyThenBringTheNextEgg()
    {
        Start();
        Toy first = game.gameToys[0].gameToy, second = game.gameToys[1].gameToy;
        for (int i = 1; i <= 5; i++)
        {
            // Each of the first five taps moves the egg one stage, Egg1 to Egg5, with no overlay.
            Do("tap Egg");
            Assert.Equal("Egg" + i, Image("Egg").sprite.name);
            Assert.False(Image("Crack").enabled);
        }
        Do("tap Egg");
        Assert.True(Image("Crack").enabled);
        Assert.False(first.toyOpened);
        Do("tap Egg");
        Assert.True(first.toyOpened);
        Assert.Equal(first.toyName, Image("Slot").sprite.name);
        Assert.False(Image("Egg").enabled || Image("Crack").enabled);
        // Revealing the toy sets its anchors to 0.1, a size of 0.8, from the 0.3 the scene started
        // with; the next egg puts them back to 0.3.
        Assert.Equal(0.1f, game.toyTransform.anchorMin.x);
        Do("tap Egg");
        Assert.True(Image("Egg").enabled);
        Assert.Equal(second.themeEgg, Image("Egg").sprite.name);
        Assert.Equal(second.toyName, Image("Toy").sprite.name);
        Assert.Equal(0.3f, game.toyTransform.anchorMin.x);
        // The eight taps give exactly these seven sound lines in this order, each a clip name and
        // a volume.
        Assert.Equal(new[] { "Sound1 at volume 0.7", "Sound1 at volume 1", "Sound2 at volume 0.7", "Sound2 at volume 1",
            "Sound2 at volume 0.85", "Sound3 at volume 1", "Sound4 at volume 1" }.Select(s => "sound: " + s), Sounds());
    }

    [Fact]
    public void PickingASlotMakesItTheTargetRefusesATakenOneAndReleasesAnUnrevealedOne()
    {
        Start();
        // Picking slot 3 before the first egg opens releases slot 1 and makes slot 3 the target.
        Do("tap Egg", "tap Slot 3");
        Assert.Equal(new[] { false, false, true }, game.gameToys.Take(3).Select(g => g.openedGameToy));
        Assert.Equal(game.gameToys[2].gameToy.themeEgg, Image("Egg").sprite.name);
        RevealFirstToy();
        // A slot whose toy is already revealed is refused: the egg stays hidden.
        Do("tap Slot 3");
        Assert.False(Image("Egg").enabled);
        Do("tap Slot 5");
        Assert.True(Image("Egg").enabled);
        // Slot 3 stays marked after its reveal and slot 5 becomes the new target.
        Assert.Equal(new[] { false, false, true, false, true }, game.gameToys.Take(5).Select(g => g.openedGameToy));
    }

    [Fact]
    public void EmptyingEverySlotWinsTheRoundAndNextStartsANewOne()
    {
        // With four wins already counted, this round's win text reads "Level 5".
        PlayerPrefs.SetInt("CountWinsAllTime", 4);
        Start();
        // Eight taps per slot, seven to reveal and one to bring the next egg, times 15 slots: 120
        // taps.
        Do(Enumerable.Repeat("tap Egg", 15 * 8).ToArray());
        Assert.True(game.winPanel.activeSelf && !game.gamePanel.activeSelf);
        Assert.Contains("ad: interstitial YOUR_INTERSTITIAL_AD_UNIT_ID shown", output.ToString());
        Assert.Equal("Level 5\n Done!", game.winText.text);
        // 0.5 s plus the command's own frame is 0.6 s, enough for the first star; 1.1 s in all
        // shows all three, each with Sound5.
        Do("wait 0.5");
        Assert.Equal(new[] { true, false, false }, game.starImages.Select(s => s.enabled));
        Do("wait 1");
        Assert.All(game.starImages, s => Assert.True(s.enabled));
        Assert.Equal(3, Sounds().Count(s => s.Contains("Sound5")));
        Do("tap Next", "wait 0.3");
        Assert.True(game.gamePanel.activeSelf && !game.winPanel.activeSelf);
        Assert.All(game.starImages, s => Assert.False(s.enabled));
        Assert.Equal(1, game.gameToys.Count(g => g.openedGameToy));
        Assert.True(Image("Egg").enabled);
    }

    [Fact]
    public void TheThemesButtonShowsFourThemesAPageWithRenewedCountsAndPreviews()
    {
        Start();
        RevealFirstToy();
        Toy found = game.gameToys[0].gameToy;
        Do("tap Themes");
        // The switch waits, so the panel is still hidden right after the tap.
        Assert.False(game.themePanel.activeSelf);
        Do("wait 0.5");
        Assert.True(game.themePanel.activeSelf && !game.gamePanel.activeSelf);
        // Four sections a page, so the catalogue's five themes need two pages.
        Assert.Equal(2, game.listFotAllThemes.childCount);
        // Each count reads "opened/total", and only the found toy's theme has 1 opened.
        Assert.Equal(game.toyGameData.GetListThemes().Select(t => (t == found.themeEgg ? 1 : 0) + "/" + game.toyGameData.GetCountByTheme(t)),
            scene.Active("Count").Select(g => g.GetComponent<Text>()).Where(t => t.enabled).Select(t => t.text));
        Assert.Equal(new[] { "Cats-1", "Cats-2", "Cats-3" }, Shown("Cats/Preview"));
        Assert.Equal(new[] { "Dogs-1", "Dogs-2" }, Shown("Dogs/Preview"));
        Do("tap Return");
        Assert.True(game.gamePanel.activeSelf && !game.themePanel.activeSelf);
    }

    [Fact]
    public void ATapOnAThemeShowsItsToysFoundOnesWhiteAndReturnGoesBack()
    {
        Start();
        RevealFirstToy();
        Toy found = game.gameToys[0].gameToy;
        // The tap path relies on each section being named after its theme, so "Cats/Back" matches.
        Do("tap Themes", "wait 0.5", $"tap {found.themeEgg}/Back");
        Assert.True(game.toysPanel.activeSelf && !game.themePanel.activeSelf);
        Assert.Equal(game.toyGameData.GetToysByTheme(found.themeEgg).Select(t => t.toyName), Shown("SectionToy"));
        Assert.All(scene.Active("SectionToy").Select(g => g.GetComponent<Image>()).Where(i => i.enabled),
            i => Assert.Equal(i.sprite.name == found.toyName ? Color.white : Color.black, i.color));
        Assert.Equal(1, game.scrollSnapToysGrid.pageCount);
        Do("tap Return");
        Assert.True(game.themePanel.activeSelf && !game.toysPanel.activeSelf);
    }

    [Fact]
    public void ToyPagesHold25ToysAndAreBuiltAnewForEachTheme()
    {
        ToyData toys = new ToyData();
        // 30 toys in theme Big and one in theme Small.
        foreach (string name in Enumerable.Range(1, 30).Select(i => "Big-" + i).Append("Small-1")) toys.AddToy(new Toy { toyName = name });
        toys.ReNewThemeForAll();
        Start(JsonUtility.ToJson(toys));
        Do("tap Themes", "wait 0.5", "tap Big/Back");
        // 30 toys at 25 a page fill one page and five images of a second.
        Assert.Equal(new[] { 25, 5 }, scene.Active("GridToys").Select(p => p.GetComponentsInChildren<Image>().Count(i => i.enabled)));
        Assert.Equal(2, game.scrollSnapToysGrid.pageCount);
        // The pages are rebuilt for the new theme, so Small's one toy gives a single page.
        Do("tap Return", "tap Small/Back");
        Assert.Equal(new[] { "Small-1" }, Shown("SectionToy"));
        Assert.Equal(1, game.scrollSnapToysGrid.pageCount);
    }

    [Fact]
    public void ATapOnAToyShowsItLargeInItsColour()
    {
        Start();
        // The second Cats toy, not yet found, so it shows large in black.
        Do("tap Themes", "wait 0.5", "tap Cats/Back", "tap SectionToy 2");
        Assert.True(game.oneToyPanel.activeSelf && !game.toysPanel.activeSelf);
        Assert.Equal("Cats-2", game.oneToyImage.sprite.name);
        Assert.Equal(Color.black, game.oneToyImage.color);
        Do("tap Return");
        Assert.True(game.toysPanel.activeSelf && !game.oneToyPanel.activeSelf);
    }

    [Fact]
    public void TheRatePromptShowsAfterMoreThanThreeSavesUntilRateIsPressed()
    {
        // With three plays counted the prompt is not yet due; the next save takes the count past
        // three.
        PlayerPrefs.SetInt("CountPlays", 3);
        Start();
        Assert.False(game.ratePanel.activeSelf);
        Restart();
        Assert.True(game.ratePanel.activeSelf && !game.gamePanel.activeSelf);
        Do("tap Later");
        Assert.True(game.gamePanel.activeSelf && !game.ratePanel.activeSelf);
        Restart();
        Do("tap Rate");
        Assert.True(game.gamePanel.activeSelf && !game.ratePanel.activeSelf);
        Assert.Contains("open URL: https://play.google.com/store/apps/details?id=", output.ToString());
        Assert.Equal(0, PlayerPrefs.GetInt("RatePressed"));
        Restart();
        Assert.False(game.ratePanel.activeSelf);
    }

    [Fact]
    public void HoldingTheHiddenButtonOverTenSecondsOpensEveryToyAndRecoloursThePages()
    {
        Start();
        // 9 s is too short: nothing opens, even after the release.
        Do("tap Themes", "wait 0.5", "tap Cats/Back", "hold 9");
        Assert.Empty(game.toyGameData.GetOpenedToys(true));
        // Over ten seconds every toy opens, the open page turns white and Sound5 plays.
        Do("hold 10.5");
        Assert.Empty(game.toyGameData.GetOpenedToys(false));
        Assert.All(scene.Active("SectionToy").Select(g => g.GetComponent<Image>()).Where(i => i.enabled), i => Assert.Equal(Color.white, i.color));
        Assert.Contains(Sounds(), s => s.Contains("Sound5"));
    }

    [Fact]
    public void FocusLossDestroyingAndEscapeSaveTheCatalogueAndThePrefs()
    {
        Start();
        RevealFirstToy();
        // Gaining focus saves nothing; losing it writes the catalogue and counts one play.
        Do("focus on");
        Assert.False(DataStorage.CheckFile(StorageMethod.JSON));
        Do("focus off");
        Assert.True(DataStorage.LoadFromFIle<ToyData>(StorageMethod.JSON).GetToyByName(game.gameToys[0].gameToy.toyName).toyOpened);
        Assert.Equal(1, PlayerPrefs.GetInt("CountPlays"));
        // Escape ends the program, so Do returns false, and by then CountPlays has reached 3.
        Assert.False(scene.Do("key Escape"));
        Assert.Equal(3, PlayerPrefs.GetInt("CountPlays"));
    }

    [Fact]
    public void EditorKeysWorkOnlyInTheEditor()
    {
        // Out of the editor, S and T do nothing: no file and still two theme pages.
        Application.isEditor = false;
        Start();
        Do("key S", "key T");
        Assert.False(DataStorage.CheckFile(StorageMethod.JSON));
        Assert.Equal(2, game.listFotAllThemes.childCount);
        Application.isEditor = true;
        Do("key T");
        // T in the editor doubles the theme pages from two to four.
        Assert.Equal(4, game.listFotAllThemes.childCount);
        Do("key S");
        Assert.True(DataStorage.CheckFile(StorageMethod.JSON));
        Do("key D");
        Assert.False(DataStorage.CheckFile(StorageMethod.JSON));
        // Every toy is opened first, so the rebuilt file proves J writes all toys unopened, one
        // for each toy sprite.
        game.toyGameData.AllToyOpen();
        Do("key J");
        ToyData rebuilt = DataStorage.LoadFromFIle<ToyData>(StorageMethod.JSON);
        Assert.Equal(game.toySprites.Select(s => s.name), rebuilt.GetOpenedToys(false).Select(t => t.toyName));
        Assert.Equal(new[] { "Cats", "Dogs", "Birds", "Fish", "Bears" }, rebuilt.GetListThemes());
        rebuilt.GetToyByName("Fish-2").toyOpened = true;
        DataStorage.SaveToFile(rebuilt, StorageMethod.JSON);
        // L reloads the catalogue from the saved file, so only the toy marked in it is opened.
        Do("key L");
        Assert.Equal("Fish-2", game.toyGameData.GetOpenedToys(true).Single().toyName);
        // Space takes the second slot.
        Do("key Space");
        Assert.True(game.gameToys[1].openedGameToy);
    }

    [Fact]
    public void ASecondControllerIsDestroyedAtOnceAndTheFirstStaysTheInstance()
    {
        Start();
        ToyController copy = UnityEngine.Object.Instantiate(game.gameObject).GetComponent<ToyController>();
        // One frame runs the copy's Awake, which destroys it before Start, so nothing is saved and
        // no second banner is shown.
        PlayerLoop.Frame();
        Assert.False(copy);
        Assert.Same(game, ToyController.instance);
        Assert.False(DataStorage.CheckFile(StorageMethod.JSON));
        Assert.Single(output.ToString().Split('\n'), l => l.StartsWith("ad: banner"));
    }

    [Fact]
    public void CatalogueCalls()
    {
        ToyData toys = new ToyData();
        // "Owl" has no dash, and its theme is the whole name.
        foreach (string name in new[] { "Cats-1", "Dogs-1", "Cats-2", "Owl" }) toys.AddToy(new Toy { toyName = name });
        toys.ReNewThemeForAll();
        Assert.Equal(new[] { "Cats", "Dogs", "Owl" }, toys.GetListThemes());
        Toy cats2 = toys.GetToyByName("Cats-2");
        Assert.Null(toys.GetToyByName("Cats-3"));
        Assert.Equal(new[] { "Cats-1", "Cats-2" }, toys.GetToysByTheme("Cats").Select(t => t.toyName));
        cats2.toyOpened = cats2.toySelected = true;
        Assert.Equal(new[] { cats2 }, toys.GetOpenedToys(true));
        Assert.Equal(3, toys.GetOpenedToys(false).Count);
        Assert.Equal((1, 2), (toys.GetCountOpenedByTheme("Cats"), toys.GetCountByTheme("Cats")));
        toys.EraseSelecter();
        Assert.False(cats2.toySelected);
        Assert.Contains(toys.GetRandomToy(), toys.GetToys());
        toys.AllToyOpen();
        Assert.Empty(toys.GetOpenedToys(false));
        toys.AllToyOpen(false);
        Assert.Empty(toys.GetOpenedToys(true));
        toys.RemoveToy(cats2);
        // Removing a toy that is already gone changes nothing, so four toys become three.
        toys.RemoveToy(cats2);
        Assert.Equal(3, toys.GetLenght());
    }

    [Fact]
    public void AnAccordionBringsItsLayoutComponentsAndKeepsItsTransition()
    {
        GameObject group = new GameObject("Group");
        Accordion accordion = group.AddComponent<Accordion>();
        // The three layout components come along with the Accordion when it is added.
        Assert.True(group.GetComponent<VerticalLayoutGroup>() && group.GetComponent<ContentSizeFitter>() && group.GetComponent<ToggleGroup>());
        accordion.transition = Accordion.Transition.Tween;
        accordion.transitionDuration = 0.5f;
        Assert.Equal((Accordion.Transition.Tween, 0.5f), (accordion.transition, accordion.transitionDuration));
    }
}
