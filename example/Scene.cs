// The example host's scene: the game's objects built as the inspector would wire them, with blank
// placeholder sprites and sounds (the art is missing), and the commands that play it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// Builds every object in code rather than from a scene file, so a test or the console host can
/// reach the controller, panels and buttons directly; Do drives it one command and one 0.1 s frame
/// at a time.
/// </summary>
public class Scene
{
    /// <summary>
    /// Root of every panel; Tap, Active and Show search only below it, so the prefab pages built
    /// with a null parent never show up there.
    /// </summary>
    public readonly GameObject canvas = new GameObject("Canvas");
    public readonly ToyController controller;

    /// <summary>Builds the scene around the catalogue (ToyData as JSON) and runs its first frame.</summary>
    public Scene(string catalogue)
    {
        // Parsed here only to name the placeholder sprites; the controller gets the same text
        // through toysJSON.
        ToyData toys = JsonUtility.FromJson<ToyData>(catalogue);
        GameObject game = Obj("GamePanel", canvas), win = Obj("WinPanel", canvas, false), themes = Obj("ThemePanel", canvas, false),
            toysPanel = Obj("ToysPanel", canvas, false), oneToy = Obj("OneToyPanel", canvas, false), rate = Obj("RatePanel", canvas, false);
        GameObject host = new GameObject("ToyController");
        host.AddComponent<AudioSource>();
        ToyController c = controller = host.AddComponent<ToyController>();
        c.toysJSON = new TextAsset(catalogue);
        // Each toy sprite is named after its toyName, which is how the tests and Show tell which
        // toy an image shows.
        c.toySprites = toys.GetToys().Select(t => new Sprite { name = t.toyName }).ToArray();
        c.themeEggs = toys.GetListThemes().Select(t => new Sprite { name = t }).ToArray();
        // Seven egg sprites, Egg0 to Egg6; the crack stages shown while tapping are read off these
        // names.
        c.eggSprites = Enumerable.Range(0, 7).Select(i => new Sprite { name = "Egg" + i }).ToArray();
        c.sounds = Enumerable.Range(0, 6).Select(i => new AudioClip { name = "Sound" + i }).ToArray();
        c.gameToys = Enumerable.Range(0, 15).Select(i => new ToyController.GameToy()).ToArray();
        // Each of the 15 slots is an image with a button that calls NewEgg with that slot's own
        // index.
        c.gameAroundImages = Enumerable.Range(0, 15).Select(i => Btn(Img("Slot", game), () => c.NewEgg(i))).ToArray();
        // Anchors of 0.3 give the toy image a size of 1 − 0.3 − 0.3 = 0.4, which Show prints as
        // "size 0.4".
        c.targetImage = Img("Toy", game, anchors: 0.3f);
        c.toyTransform = c.targetImage.transform;
        c.targetImageEgg = Btn(Img("Egg", game, anchors: 0.1f), c.TargetClick);
        // The crack overlay starts hidden and has its own sprite name, so Show can tell it from
        // the egg.
        c.targetImageEggDop = Img("Crack", game, "Crack", false);
        Btn(Obj("Themes", game), () => c.DelayUISwitcher(2));
        c.winText = Obj("WinText", win).AddComponent<Text>();
        // Three hidden stars for the win panel.
        c.starImages = Enumerable.Range(0, 3).Select(i => Img("Star", win, "Star", false)).ToArray();
        Btn(Obj("Next", win), () => c.UISwitcher(1));
        c.listFotAllThemes = Obj("ThemeList", themes).transform;
        Btn(Obj("Return", themes), () => c.UISwitcher(7));
        c.listFotAllToys = Obj("ToyList", toysPanel).transform;
        // ScrollSnap counts its children in Awake, and Awake runs only once its object is active,
        // so the count comes from whatever pages exist when the toys panel first opens.
        c.scrollSnapToysGrid = c.listFotAllToys.gameObject.AddComponent<ScrollSnap>();
        Btn(Obj("Return", toysPanel), () => c.UISwitcher(6));
        c.oneToyImage = Img("OneToy", oneToy);
        Btn(Obj("Return", oneToy), () => c.UISwitcher(5));
        Btn(Obj("Rate", rate), () => c.RateButton(true));
        Btn(Obj("Later", rate), () => c.RateButton(false));
        c.gamePanel = game; c.winPanel = win; c.themePanel = themes; c.toysPanel = toysPanel; c.oneToyPanel = oneToy; c.ratePanel = rate;

        // The prefabs, kept out of the canvas: a page of 25 toys, and a page of four theme sections.
        c.prefabGridToys = Obj("GridToys", null);
        // 25 disabled toy images, each with a button that has no listener here.
        for (int i = 0; i < 25; i++) Btn(Img("SectionToy", c.prefabGridToys, enabled: false), null);
        c.prefabGridThemes = Obj("GridThemes", null);
        for (int i = 0; i < 4; i++)
        {
            // Each theme section holds a hidden count text, a Back image-button and three hidden
            // previews.
            GameObject section = Obj("Section", c.prefabGridThemes);
            section.tag = "Section";
            Obj("Count", section).AddComponent<Text>().enabled = false;
            Btn(Img("Back", section, "ThemeBack", false), null);
            for (int j = 0; j < 3; j++) Img("Preview", section, enabled: false);
        }
        // This first frame runs Awake and Start on the active scripts, so the controller is set up
        // before the first command; scripts under the inactive panels wait until those panels are
        // shown.
        PlayerLoop.Frame();
    }

    /// <summary>
    /// A null parent makes a root object outside the canvas; an inactive object and all below it
    /// are skipped by Active and Show.
    /// </summary>
    static GameObject Obj(string name, GameObject parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent?.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Anchors are set symmetrically, from (a, a) to (1 − a, 1 − a); the default 0.5 gives zero
    /// width, so Show prints no size for it.
    /// </summary>
    static Image Img(string name, GameObject parent, string sprite = null, bool enabled = true, float anchors = 0.5f)
    {
        Image image = Obj(name, parent).AddComponent<Image>();
        image.sprite = sprite == null ? null : new Sprite { name = sprite };
        image.enabled = enabled;
        image.transform.anchorMin = new Vector2(anchors, anchors);
        image.transform.anchorMax = new Vector2(1 - anchors, 1 - anchors);
        return image;
    }

    /// <summary>
    /// Returns the image so a button can be added inside an expression, as the slot and egg lines
    /// do.
    /// </summary>
    static Image Btn(Image image, Action onClick)
    {
        Btn(image.gameObject, onClick);
        return image;
    }

    static void Btn(GameObject go, Action onClick)
    {
        Button button = go.AddComponent<Button>();
        // A null action leaves the button with no listener.
        if (onClick != null) button.onClick.AddListener(onClick);
    }

    /// <summary>Runs one command and then a frame of 0.1 s; false once the program has ended.</summary>
    public bool Do(string line)
    {
        // Repeated spaces give no empty words, and a blank line gives no words at all, so it falls
        // to the null case and only a frame passes.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (w.FirstOrDefault())
        {
            case null:
                break;
            case "tap":
                // The optional count picks the n-th matching button, so "tap Slot 3" clicks the
                // third slot; a missing or non-numeric count means 1.
                Tap(w.ElementAtOrDefault(1), w.Length > 2 && int.TryParse(w[2], out int n) ? n : 1);
                break;
            // The seconds are read with the invariant culture, so "0.5" works in any locale; a
            // word that does not parse falls through to the unknown-command case.
            case "wait" when float.TryParse(w.ElementAtOrDefault(1), NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                Wait(seconds);
                break;
            case "hold" when float.TryParse(w.ElementAtOrDefault(1), NumberStyles.Float, CultureInfo.InvariantCulture, out float held):
                // Presses the hidden button, lets the time pass in frames, releases it, then
                // recolours the toys; "hold 10.5" runs 105 frames between press and release.
                controller.ButtonToAllOpen(true);
                Wait(held);
                controller.ButtonToAllOpen(false);
                controller.RecheckAllToysForShow();
                break;
            // Enum.TryParse is case-sensitive here, so "key Escape" works but "key escape" is
            // unknown.
            case "key" when Enum.TryParse(w.ElementAtOrDefault(1), out KeyCode key):
                PlayerLoop.Press(key);
                break;
            case "focus" when w.ElementAtOrDefault(1) is "on" or "off":
                PlayerLoop.Focus(w[1] == "on");
                break;
            case "show":
                Show();
                break;
            case "spawn":
                // A second ToyController, as loading the scene again would bring.
                ToyController copy = UnityEngine.Object.Instantiate(controller.gameObject).GetComponent<ToyController>();
                PlayerLoop.Frame();
                // The ! uses Object's bool conversion, so it prints true once the copy has been
                // destroyed.
                Console.WriteLine($"second ToyController destroyed: {!copy}; the first is the instance: {ToyController.instance == controller}");
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
        // Every command, even an unknown one, ends with one more frame, so "wait 0.5" advances the
        // clock by 0.6 s in all.
        PlayerLoop.Frame();
        if (!Application.quitRequested) return true;
        // Quit only raises a flag; the shutdown destroys every object and resets the clock, so the
        // same process can build a new Scene.
        PlayerLoop.Shutdown();
        return false;
    }

    static void Wait(float seconds)
    {
        // Rounds the number of 0.1 s frames: 0.5 gives 5 frames and 9 gives 90.
        for (int i = 0; i < Math.Round(seconds / 0.1f); i++) PlayerLoop.Frame();
    }

    /// <summary>Clicks the n-th active button whose path of names ends with the given one.</summary>
    void Tap(string path, int n)
    {
        // Objects without a Button drop out through the bool conversion; ElementAtOrDefault gives
        // null when n is 0 or beyond the matches, which then prints the message.
        Button button = Active(path).Select(g => g.GetComponent<Button>()).Where(b => b).ElementAtOrDefault(n - 1);
        if (button) button.onClick.Invoke();
        else Console.WriteLine($"no active button {path} {n}");
    }

    /// <summary>The canvas's active objects, in hierarchy order, whose path of names ends with the given one.</summary>
    public IEnumerable<GameObject> Active(string path) =>
        canvas.GetComponentsInChildren<Transform>().Select(t => t.gameObject).Where(g => g.activeInHierarchy && PathOf(g).EndsWith("/" + path));

    /// <summary>
    /// Gives the full name path from the root, such as "Canvas/GamePanel/Egg"; Active matches the
    /// end of it after a slash, so "Egg" matches whole names only and the canvas itself, with no
    /// slash, never matches.
    /// </summary>
    static string PathOf(GameObject g) => g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;

    /// <summary>Prints each active panel and under it what shows: images, texts, buttons, pages.</summary>
    void Show()
    {
        // Only active objects count, in hierarchy order, so a hidden panel and everything under it
        // are left out.
        foreach (RectTransform t in canvas.GetComponentsInChildren<RectTransform>().Where(t => t.gameObject.activeInHierarchy))
        {
            if (t.parent == canvas.transform) Console.WriteLine(t.name);
            // The canvas and the panels themselves carry nothing to print; the panels were printed
            // above as headings.
            if (t.parent == null || t.parent == canvas.transform) continue;
            Image image = t.GetComponent<Image>();
            Text text = t.GetComponent<Text>();
            ScrollSnap snap = t.GetComponent<ScrollSnap>();
            var what = new List<string>();
            if (image && image.enabled)
            {
                what.Add(image.sprite ? image.sprite.name : "(no sprite)");
                if (image.color != Color.white) what.Add(image.color.ToString());
                // Shown only when the width is positive, so the default zero-size anchors print no
                // size.
                if (t.anchorMax.x > t.anchorMin.x) what.Add($"size {t.anchorMax.x - t.anchorMin.x:0.##}");
            }
            if (text && text.enabled) what.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
            if (snap) what.Add($"page {snap.currentPage + 1} of {snap.pageCount}");
            // True only for a button with no image, such as Themes, Next or Return, which would
            // otherwise print nothing.
            bool button = t.GetComponent<Button>() && !image;
            if (what.Count == 0 && !button) continue;
            // An object directly under a panel is named alone; a deeper one gets its parent's name
            // too, as in "Cats/Back".
            string name = t.parent.parent == canvas.transform ? t.name : t.parent.name + "/" + t.name;
            // An image that is also a button is marked as one even though the flag above was false
            // for it.
            Console.WriteLine("  " + name + (button || image && t.GetComponent<Button>() ? " [button]" : "") + (what.Count > 0 ? ": " + string.Join(" ", what) : ""));
        }
    }
}
