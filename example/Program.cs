// The console start. It does the engine's part: builds the game (build index 0) and the shop (1)
// in code as the engine's scene files would, loads the game, then reads one command a line, runs
// frames on the stand-in engine and prints what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// All state lives in the static Engine, so Command and ScreenText work only after Start has set up
/// the scenes.
/// </summary>
public static class Program
{
    /// <summary>
    /// The bought look's colour, given to both ClickManager and SkinUnlocker; a shop picture starts
    /// grey (90, 90, 90) until SkinUnlocker.ShowUnlocked paints it with this.
    /// </summary>
    static readonly Color32 white = new Color32(255, 255, 255, 255);

    public static void Main()
    {
        // The first screen is printed before any input; the loop ends when ReadLine gives null at
        // the end of input, with one printed reply per line.
        Start();
        Console.WriteLine(ScreenText());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Command(line));
        }
    }

    /// <summary>Gives the stand-in engine both scenes and loads the game.</summary>
    public static void Start()
    {
        // Fixes the decimal point for the 0.00 formats in ScreenText, so a machine set to a comma
        // culture still prints 1.50; Command names the invariant culture itself when parsing.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Reset also destroys the kept SoundManager, whose static instance then tests false, so
        // the rebuilt game's SoundManager takes its place and plays; PlayerPrefs are reread from
        // the file on next use.
        Engine.Reset();
        // The add order makes build index 0 the game and 1 the shop, which the scene command
        // checks; clearing first keeps a second Start from leaving old builders in the list.
        Engine.scenes.Clear();
        Engine.scenes.Add(BuildGame);
        Engine.scenes.Add(BuildShop);
        Load(0);
    }

    // The scene loads at the end of one frame, and its scripts start in the next.
    static void Load(int scene)
    {
        SceneManager.LoadScene(scene);
        // During this first frame the old scene's scripts still run their updates, before
        // everything not kept is destroyed and the new builder runs with its Awakes.
        Engine.Frame();
        Engine.Frame();
    }

    /// <summary>Runs one command and returns the screen, or a short message for a bad command.</summary>
    public static string Command(string line)
    {
        // Runs of spaces give no empty words; a blank line has no words, so FirstOrDefault gives
        // null and falls to the default reply.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Every word after the command becomes a float, NaN where it does not parse: "down 540 x"
        // gives [540, NaN], which Numbers(2) then turns away.
        float[] n = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
        // True only for exactly count arguments, all finite, so NaN and infinities fail as well as
        // a wrong count.
        bool Numbers(int count) => n.Length == count && n.All(float.IsFinite);
        switch (words.FirstOrDefault())
        {
            case "down" when Numbers(2):
                Finger(TouchPhase.Began, new Vector2(n[0], n[1]));
                break;
            // A finger is down from a "down" until the frame after "up": each frame's end turns
            // Began and Moved into Stationary and Ended into none, so move and up without a finger
            // are refused.
            case "move" when Numbers(2) && Input.touchCount > 0:
                Finger(TouchPhase.Moved, new Vector2(n[0], n[1]));
                break;
            case "up" when Numbers(0) && Input.touchCount > 0:
                // The finger lifts where it last was, since mousePosition holds the last point
                // given to SetFinger.
                Finger(TouchPhase.Ended, Input.mousePosition);
                break;
            // Frames are 0.02 s and Run rounds: "wait 1" runs 50 frames, while "wait 0.005" runs
            // none and only prints the screen.
            case "wait" when Numbers(1) && n[0] >= 0:
                Engine.Run(n[0]);
                break;
            // The float must equal 0 or 1 exactly, so "1.0" passes and "0.5" is refused before the
            // cast.
            case "scene" when Numbers(1) && (n[0] == 0 || n[0] == 1):
                Load((int)n[0]);
                break;
            // PlayerController.instance tests false once its object is destroyed, as after loading
            // the shop, so the command is refused there; only x changes, and one frame lets the
            // physics step see the new place.
            case "ball" when Numbers(1) && PlayerController.instance:
                Transform ball = PlayerController.instance.transform;
                ball.position = new Vector3(n[0], ball.position.y);
                Engine.Frame();
                break;
            case "press" when words.Length == 2 && Press(words[1]):
                Engine.Frame();
                break;
            default:
                return "Unknown command or bad value: " + line.Trim();
        }
        return ScreenText();
    }

    /// <summary>
    /// Scripts see the phase for this one frame before Input.NextFrame moves it on.
    /// </summary>
    static void Finger(TouchPhase phase, Vector2 position)
    {
        Input.SetFinger(phase, position);
        Engine.Frame();
    }

    /// <summary>Calls a running script's public method of that name, as a button wired to it would.</summary>
    static bool Press(string method)
    {
        // Scripts on active objects are searched in creation order, then component order; the
        // first that declares a public parameterless method of that name is called, and
        // DeclaredOnly keeps inherited methods from matching.
        foreach (MonoBehaviour script in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            MethodInfo m = script.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (m != null)
            {
                m.Invoke(script, null);
                return true;
            }
        }
        return false;
    }

    public static string ScreenText()
    {
        var s = new StringBuilder($"Scene {SceneManager.GetActiveScene().buildIndex}\n");
        // The game block and the shop block each print only when their script is on an active
        // object, so a scene shows one of them.
        GameManager g = UnityEngine.Object.FindObjectOfType<GameManager>();
        if (g)
        {
            Vector3 ball = g.player.transform.position, camera = g.cam.transform.position;
            s.Append($"Level {g.currentlvltxt.text}, next {g.nextleveltxt.text}, progress {g.slider.value}%\n");
            s.Append($"Ball ({ball.x:0.00}, {ball.y:0.00}), camera ({camera.x:0.00}, {camera.y:0.00}), skin: {Name(g.skinManager.GetComponent<SpriteRenderer>().sprite)}\n");
            // Instantiate names each copy after its source plus "(Clone)", so copies of the "Line"
            // template count here, while the template itself is out of the scene.
            s.Append($"Lines left {g.numberofLines}, drawn {UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.gameObject.name == "Line(Clone)")}\n");
            s.Append($"Top menu {Shown(g.TopCanvas)}, game UI {Shown(g.UICanvas)}, lose canvas {Shown(PlayerController.instance.loseCanvas)}\n");
            // The music state is the AudioSource's own pause, while the sound state is the global
            // AudioListener pause; the two can differ.
            s.Append($"Music icon: {Name(g.musicimg.sprite)}, music {(SoundManager.instance.music.isPlaying ? "playing" : "paused")}; ");
            s.Append($"sound icon: {Name(g.soundimg.sprite)}, all sound {(AudioListener.pause ? "paused" : "on")}\n");
        }
        ClickManager shop = UnityEngine.Object.FindObjectOfType<ClickManager>();
        if (shop)
        {
            s.Append($"Stars {shop.starText.text}, owned {shop.skinsCount.text}, not enough stars message {Shown(shop.notenoughstars)}\n");
            s.Append(Item(shop, shop.firstSprite, "owned"));
            foreach (SkinData skin in shop.sunlocker.Skins)
            {
                s.Append(Item(shop, skin.gameObject, $"price {skin.price}, {(skin.Unlocked ? "owned" : "locked")}"));
            }
        }
        return s.ToString().TrimEnd();
    }

    static string Item(ClickManager shop, GameObject item, string state)
    {
        // Gives the point to tap with "down": the shop camera at (0, 0) with size 8/3 has 360
        // pixels a unit on the 1080 by 1920 screen, so the first sprite at (-1, 1) prints at (180,
        // 1320).
        Vector3 p = shop.cam.WorldToScreenPoint(item.transform.position);
        return $"  {item.name} at ({p.x:0}, {p.y:0}): {state}{(item.GetComponent<Outline>().enabled ? ", outlined" : "")}\n";
    }

    static string Name(Sprite sprite) => sprite ? sprite.name : "none";

    /// <summary>
    /// Reads activeSelf only, so an object under a hidden parent can still read shown.
    /// </summary>
    static string Shown(GameObject o) => o.activeSelf ? "shown" : "hidden";

    static GameObject Make(string name, float x = 0, float y = 0, string tag = "Untagged")
    {
        var o = new GameObject(name) { tag = tag };
        o.transform.position = new Vector3(x, y);
        return o;
    }

    /// <summary>
    /// The RectTransform takes the plain Transform's place and holds y as its anchored position; T
    /// is added after it.
    /// </summary>
    static T UI<T>(string name, float y = 0) where T : Component, new()
    {
        var o = new GameObject(name);
        o.AddComponent<RectTransform>().anchoredPosition = new Vector2(0, y);
        return o.AddComponent<T>();
    }

    /// <summary>
    /// An inactive object's scripts get no Start or updates, and FindObjectsOfType skips it until
    /// SetActive(true).
    /// </summary>
    static GameObject Hidden(string name)
    {
        var o = new GameObject(name);
        o.SetActive(false);
        return o;
    }

    /// <summary>
    /// Engine.Prefab takes the template out of the scene, so it meets no contacts or hits; only its
    /// Instantiate copies do.
    /// </summary>
    static GameObject Box(string name, string tag, float width, float height)
    {
        GameObject o = Make(name, tag: tag);
        o.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        return Engine.Prefab(o);
    }

    static Sprite Sprite(string name) => new Sprite { name = name };

    /// <summary>
    /// Every field is wired before any Awake, because a load runs Awake only after this builder
    /// returns, in creation order, so SoundManager's Awake comes before PlayerController's.
    /// </summary>
    static void BuildGame()
    {
        new GameObject("AdmobManager").AddComponent<AdmobManager>();
        var sound = new GameObject("SoundManager");
        // music must be set here, since SoundManager's Awake plays it; on a later game load the
        // kept one is live and this new copy destroys itself.
        sound.AddComponent<SoundManager>().music = sound.AddComponent<AudioSource>();

        GameObject camera = Make("Main Camera");
        camera.transform.position = new Vector3(0, 1.5f, -10);
        var follow = camera.AddComponent<CameraFollow>();

        GameObject ball = Make("Ball", 0, 3);
        ball.AddComponent<CircleCollider2D>().radius = 0.2f;
        // With simulated off the physics step skips the body, so the ball neither falls nor gets
        // contact calls until something turns it on.
        ball.AddComponent<Rigidbody2D>().simulated = false;
        ball.AddComponent<SpriteRenderer>();
        var player = ball.AddComponent<PlayerController>();
        player.loseCanvas = Hidden("Lose canvas");
        player.cameraFollow = follow;
        follow.player = ball.transform;

        var manager = new GameObject("GameManager");
        manager.AddComponent<AudioSource>();
        var g = manager.AddComponent<GameManager>();
        follow.GM = player.GM = g;
        g.cam = camera.AddComponent<Camera>();
        // The ball is also the skin holder, so the skin shown is its SpriteRenderer's sprite, none
        // at first.
        g.player = g.skinManager = ball;
        g.squares = Engine.Prefab(new GameObject("Squares"));
        g.shakers = Engine.Prefab(new GameObject("Shakers"));
        // Obstacles lie across the ball's path at x 0 and leave room for a ball at x 1.
        g.obstaclePrefabs.Add(Box("Bar", "Obstacle", 1, 0.3f));
        // Bar reaches x ±0.5 and Block ±0.3, while a ball of radius 0.2 at x 1 reaches no lower
        // than 0.8.
        g.obstaclePrefabs.Add(Box("Block", "Obstacle", 0.6f, 0.6f));
        g.winPrefab = Box("Win", "Win", 3, 0.5f);
        g.spriteLine = Box("Line", "Untagged", 1, 0.05f).transform;
        g.star = Box("Star", "Star", 0.4f, 0.4f);
        // As a trigger the star makes the physics step call OnTriggerEnter2D, which counts it,
        // rather than OnCollisionEnter2D.
        g.star.GetComponent<BoxCollider2D>().isTrigger = true;
        g.currentlvltxt = UI<Text>("Current level");
        g.nextleveltxt = UI<Text>("Next level");
        g.slider = UI<Slider>("Progress");
        g.fadeimage1 = UI<Image>("Fade top");
        g.fadeimage2 = UI<Image>("Fade bottom");
        g.EmoteRect = UI<RectTransform>("Emote", 3);
        g.DashRect = UI<RectTransform>("Dash", 0);
        g.TopCanvas = new GameObject("Top menu");
        g.UICanvas = Hidden("Game UI");
        g.skins.AddRange(new[] { Sprite("Skin 1"), Sprite("Skin 2"), Sprite("Skin 3") });
        g.musicimg = UI<Image>("Music");
        g.soundimg = UI<Image>("Sound");
        g.musicimg.sprite = g.musicSprite = Sprite("Music on");
        g.soundimg.sprite = g.Sound = Sprite("Sound on");
        g.noMusic = Sprite("Music off");
        g.noSound = Sprite("Sound off");
    }

    static void BuildShop()
    {
        GameObject camera = Make("Main Camera");
        camera.transform.position = new Vector3(0, 0, -10);
        var shop = new GameObject("Shop");
        var unlocker = shop.AddComponent<SkinUnlocker>();
        var click = shop.AddComponent<ClickManager>();
        click.cam = camera.AddComponent<Camera>();
        // Gives 360 pixels a unit: 2 × 8/3 = 16/3 units spread over 1920 pixels.
        click.cam.orthographicSize = 8 / 3f;
        click.sunlocker = unlocker;
        click.white = unlocker.white = white;
        click.firstSprite = ShopItem("First sprite", -1, 1);
        click.firstSprite.tag = "FirstSprite";
        for (int i = 0; i < 3; i++)
        {
            // Integer math lays the skins out: i 0 at (0, 1), i 1 at (1, 1), i 2 at (-1, 0),
            // beside the first sprite at (-1, 1).
            GameObject item = ShopItem("Skin " + (i + 1), (i + 1) % 3 - 1, 1 - (i + 1) / 3);
            var data = item.AddComponent<SkinData>();
            data.Id = i + 1;
            // Prices 5, 10 and 20.
            data.price = 5 << i;
            unlocker.Skins.Add(data);
            // ShowUnlocked relies on child order: each parent assignment appends, giving picture
            // 0, lock 1, price 2, and the frame as the picture's child 0.
            var picture = UI<Image>("Picture");
            picture.color = new Color32(90, 90, 90, 255);
            picture.transform.parent = item.transform;
            UI<Image>("Frame").transform.parent = picture.transform;
            UI<Image>("Lock").transform.parent = item.transform;
            UI<Text>("Price").transform.parent = item.transform;
        }
        click.notenoughstars = Hidden("Not enough stars");
        click.anim = click.notenoughstars.AddComponent<Animation>();
        // The component added after Prefab still belongs to the template, which stays out of the
        // scene.
        click.unlockParticles = Engine.Prefab(new GameObject("Unlock particles"));
        click.unlockParticles.AddComponent<ParticleSystem>();
        click.scroll = UI<ScrollRect>("Scroll");
        click.skinsCount = UI<Text>("Skins count");
        click.starText = UI<Text>("Stars");
        click.errorSound = new GameObject("Error sound").AddComponent<AudioSource>();
        click.unlockedSound = new GameObject("Unlocked sound").AddComponent<AudioSource>();
    }

    static GameObject ShopItem(string name, float x, float y)
    {
        GameObject item = Make(name, x, y);
        // The 0.8 box is what a point hit at the item finds; the outline starts off and ScreenText
        // reports when it is on.
        item.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        item.AddComponent<Outline>().enabled = false;
        return item;
    }
}
