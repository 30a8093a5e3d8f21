/*
 * Drives the game through the text commands of `Program.Command`, which advance time, simulate
 * touches, press named buttons and load scenes, and then checks scene objects, PlayerPrefs and
 * console output. The constructor prepares each test, and the static helpers look up objects in
 * the loaded scenes. `Do` fails a test at the first command whose reply does not begin with
 * "Scene".
 */
using System;
using System.IO;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test runs the console start's scenes from an empty PlayerPrefs file of its own.</summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one. The file variable
    /// is set before `Program.Start` so that the start reads the new file. The seed is also set
    /// first, which keeps the course the same in every test, and the exact counts below depend on
    /// that.
    /// </summary>
    public GameTests()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.GetTempFileName());
        UnityEngine.Random.InitState(1);
        Program.Start();
    }

    static void Do(params string[] commands) => Array.ForEach(commands, c => Assert.StartsWith("Scene", Program.Command(c)));
    /// <summary>
    /// `FindObjectOfType` yields null when no such object is loaded, which
    /// `ChangeToSkinOpensTheShop` uses to show the game scene has gone.
    /// </summary>
    static GameManager Game => UnityEngine.Object.FindObjectOfType<GameManager>();
    static ClickManager Shop => UnityEngine.Object.FindObjectOfType<ClickManager>();
    static Transform Ball => PlayerController.instance.transform;
    /// <summary>
    /// The tests read a simulated body as the ball being in play, and an unsimulated one as the
    /// ball having been stopped.
    /// </summary>
    static bool Falling => Ball.GetComponent<Rigidbody2D>().simulated;
    /// <summary>
    /// Names must match exactly, so spawned objects need their "(Clone)" suffix.
    /// </summary>
    static Transform[] Named(params string[] names) => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => names.Contains(t.gameObject.name)).ToArray();
    // Starts play after the opening fade with a tap at the top of the screen.
    static void Play() => Do("wait 1", "down 540 1900", "up");

    [Fact]
    public void TheCourseHasTwentyRowsAnObstacleEachAndTheWinBelow()
    {
        Assert.Equal(11, Named("Squares(Clone)").Length);
        Assert.Equal(9, Named("Shakers(Clone)").Length);
        // An absolute `right.y` of 0.5 is a tilt whose sine is ±0.5, such as 30 degrees, so 9 of
        // the 20 rows are tilted.
        Assert.Equal(9, Named("Squares(Clone)", "Shakers(Clone)").Count(r => Math.Abs(Math.Abs(r.right.y) - 0.5f) < 1e-4));
        // Sorted by ascending y, so index 0 is the lowest obstacle, at -96.05, just above the win
        // at -100.
        Transform[] obstacles = Named("Bar(Clone)", "Block(Clone)").OrderBy(t => t.position.y).ToArray();
        Assert.Equal(20, obstacles.Length);
        Assert.Equal(-96.05f, obstacles[0].position.y, 3);
        Assert.Equal("Neutral", obstacles[0].tag);
        Assert.Equal(9, obstacles[0].gameObject.layer);
        Assert.All(obstacles.Skip(1), o => Assert.Equal("Obstacle", o.tag));
        Assert.Equal(-100, Named("Win(Clone)").Single().position.y);
    }

    [Fact]
    public void APressDuringTheOpeningFadeStartsNothing()
    {
        // This tap comes before the one-second wait, while the fade is still running.
        Do("down 540 1900", "up");
        Assert.False(Game.gameStart);
        Assert.False(Falling);
        Play();
        Assert.True(Game.gameStart);
        Assert.True(Falling);
        Assert.True(Game.UICanvas.activeSelf);
        Assert.False(Game.TopCanvas.activeSelf);
    }

    [Fact]
    public void ADragDrawsALineAlongItAndEachLineLeavesFewer()
    {
        // Before play the camera is still: 216 x 288 pixels are 0.6 x 0.8 units from (0, 1.5).
        Do("down 540 960", "move 756 1248");
        // The drag is 0.6 by 0.8 units. Its length is √(0.36+0.64) = 1, its midpoint is (0.3,
        // 1.5+0.4 = 1.9), and its direction has y = 0.8/1.
        Transform line = Named("Line(Clone)").Single();
        Assert.Equal(1, line.localScale.x, 4);
        Assert.Equal(0.3f, line.position.x, 4);
        Assert.Equal(1.9f, line.position.y, 4);
        Assert.Equal(0.8f, line.right.y, 4);
        Do("up");
        // The count goes 5, then 3, then 1 across the taps, and the last tap leaves it at 1.
        Assert.Equal(5, Game.numberofLines);
        Play();
        Assert.Equal(3, Game.numberofLines);
        Do("down 540 1900", "up");
        Assert.Equal(1, Game.numberofLines);
        Do("down 540 1900", "up");
        Assert.Equal(1, Game.numberofLines);
        // A finger held through a scene load has no line in the new scene.
        Do("down 540 1900", "scene 0", "move 540 1800", "up");
    }

    [Fact]
    public void TheSliderShowsProgressAndTheCameraFollowsTheBall()
    {
        Do("ball 1");
        Play();
        Do("wait 2");
        // Progress is the ball's share of 99 units of descent, rounded to a percent. For example,
        // y = -19.8 gives 20.
        Assert.Equal(Mathf.Round(Ball.position.y / -99 * 100), Game.slider.value);
        Assert.InRange(Game.slider.value, 10, 30);
        // The camera stays 1.5 units below the ball.
        Assert.Equal(Ball.position.y - 1.5f, Game.cam.transform.position.y, 4);
    }

    [Fact]
    public void MusicStartsMutedAndTheSoundTogglesAreSaved()
    {
        Assert.False(SoundManager.instance.music.isPlaying);
        Assert.Equal("Music off", Game.musicimg.sprite.name);
        Assert.Equal(1, PlayerPrefs.GetInt("SoundVolume"));
        Assert.False(AudioListener.pause);
        AudioSource music = SoundManager.instance.music;
        // The scene reload in between checks that the toggles survive it and that the same music
        // source is kept.
        Do("press MuteMusic", "press MuteSound", "scene 0");
        Assert.Same(music, SoundManager.instance.music);
        Assert.True(music.isPlaying);
        Assert.Equal("Music on", Game.musicimg.sprite.name);
        Assert.Equal("Sound off", Game.soundimg.sprite.name);
        Assert.True(AudioListener.pause);
        // Pressing again reverses both toggles, and the music state is saved as volume 0.
        Do("press MuteMusic", "press MuteSound");
        Assert.Equal(0, SoundManager.instance.music.volume);
        Assert.Equal(0, PlayerPrefs.GetInt("MusicVolume"));
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void TheChosenSkinIsOnTheBall()
    {
        Assert.Null(Ball.GetComponent<SpriteRenderer>().sprite);
        // The skin index is read on scene load, so the reload is needed before the sprite changes.
        PlayerPrefs.SetInt("Active", 2);
        Do("scene 0");
        Assert.Equal("Skin 2", Ball.GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void ChangeToSkinOpensTheShop()
    {
        // The wait gives the load time to finish. Build index 1 is the shop scene.
        Do("press ChangeToSkin", "wait 0.5");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(Shop);
        Assert.Null(Game);
    }

    [Fact]
    public void AnObstacleLosesAfterASecondAndRestartReloads()
    {
        Play();
        // Frames run one at a time, up to 100, until the ball stops on an obstacle.
        for (int i = 0; i < 100 && Falling; i++) Engine.Frame();
        Assert.False(Falling);
        Do("wait 0.1");
        // The camera shakes sideways after the hit, is back at x = 0 by 0.9 s, and the lose canvas
        // appears between 0.9 and 1.1 s.
        Assert.NotEqual(0, Game.cam.transform.position.x);
        Do("wait 0.8");
        Assert.Equal(0, Game.cam.transform.position.x);
        Assert.False(PlayerController.instance.loseCanvas.activeSelf);
        Do("wait 0.2");
        Assert.True(PlayerController.instance.loseCanvas.activeSelf);
        // With precision 0 both values are rounded to whole numbers, so this only checks that the
        // ball's y rounds to the same as 0.075, which is 0.
        Assert.Equal(-0.275f + 0.15f + 0.2f, Ball.position.y, 0);
        GameManager old = Game;
        Do("press RestartScene", "wait 0.5");
        Assert.NotSame(old, Game);
        Assert.False(PlayerController.instance.loseCanvas.activeSelf);
        // The reload puts the ball back at its start height of 3.
        Assert.Equal(3, Ball.position.y);
    }

    [Fact]
    public void TheNeutralObstacleDoesNoHarm()
    {
        Play();
        Transform neutral = Named("Bar(Clone)", "Block(Clone)").Single(o => o.CompareTag("Neutral"));
        // The ball starts 0.6 above the neutral obstacle and must end more than 0.5 below it, so
        // it passed through.
        Ball.position = neutral.position + new Vector3(0, 0.6f);
        Do("wait 0.5");
        Assert.True(Falling);
        Assert.True(Ball.position.y < neutral.position.y - 0.5f);
    }

    [Fact]
    public void AStarIsEarnedAndGoes()
    {
        Play();
        Transform star = Named("Star(Clone)").First();
        Ball.position = star.position + new Vector3(0, 0.5f);
        Do("wait 0.3");
        Assert.Equal(1, PlayerPrefs.GetInt("Stars"));
        // Unity's bool conversion is false for a destroyed object.
        Assert.False(star.gameObject);
    }

    [Fact]
    public void TheWinRaisesTheLevel()
    {
        Do("ball 1");
        Play();
        Do("wait 6");
        Assert.Equal(2, PlayerPrefs.GetInt("Level"));
        Assert.Equal("2", Game.currentlvltxt.text);
        Assert.Equal("3", Game.nextleveltxt.text);
    }

    [Fact]
    public void ShopTapsRefuseBuyAndSelect()
    {
        // The count starts at 1 and the first sprite is outlined before anything is bought.
        Do("scene 1");
        SkinData skin = Shop.sunlocker.Skins[0];
        Assert.Equal("1 / 65", Shop.skinsCount.text);
        Assert.True(Shop.firstSprite.GetComponent<UnityEngine.UI.Outline>().enabled);
        // The first tap with no stars shows the warning. The second tap plays the animation and
        // still buys nothing.
        Do("down 540 1320", "up");
        Assert.True(Shop.notenoughstars.activeSelf);
        Assert.True(Shop.errorSound.isPlaying);
        Do("down 540 1320", "up");
        Assert.True(Shop.anim.isPlaying);
        Assert.False(skin.Unlocked);

        PlayerPrefs.SetInt("Stars", 7);
        // Moving the finger 20 pixels makes this a drag rather than a tap, so nothing is bought.
        Do("down 540 1320", "move 540 1300", "up");
        Assert.False(skin.Unlocked);
        Do("down 540 1320", "up");
        Assert.True(skin.Unlocked);
        // The stars go from 7 to 2, so the skin costs 5.
        Assert.Equal("2", Shop.starText.text);
        Assert.Equal("2 / 65", Shop.skinsCount.text);
        Assert.Equal(1, PlayerPrefs.GetInt("Skin1"));
        Assert.True(UnityEngine.Object.FindObjectOfType<ParticleSystem>().isPlaying);
        Assert.Equal(1, skin.transform.childCount);
        Assert.Equal(0, PlayerPrefs.GetInt("Active"));
        // Scrolling is off for between 1.4 and 1.6 seconds after the purchase.
        Do("wait 1.4");
        Assert.False(Shop.scroll.vertical);
        Do("wait 0.2");
        Assert.True(Shop.scroll.vertical);

        Do("down 540 1320", "up");
        Assert.Equal(1, PlayerPrefs.GetInt("Active"));
        Assert.True(skin.GetComponent<UnityEngine.UI.Outline>().enabled);
        Assert.False(Shop.firstSprite.GetComponent<UnityEngine.UI.Outline>().enabled);
        // The tap at x 180 lands on the first sprite and selects it again.
        Do("down 180 1320", "up");
        Assert.Equal(0, PlayerPrefs.GetInt("Active"));
        Assert.False(skin.GetComponent<UnityEngine.UI.Outline>().enabled);
    }

    [Fact]
    public void ABoughtSkinIsStillOwnedInALaterRun()
    {
        // Five stars exactly meet the price.
        PlayerPrefs.SetInt("Stars", 5);
        Do("scene 1", "down 540 1320", "up");
        // The environment variable is unchanged, so the second start reads the same PlayerPrefs
        // file.
        Program.Start();
        Do("scene 1");
        Assert.True(Shop.sunlocker.Skins[0].Unlocked);
        Assert.Equal(1, Shop.sunlocker.Skins[0].transform.childCount);
        Assert.False(Shop.sunlocker.Skins[1].Unlocked);
        Assert.Equal("2 / 65", Shop.skinsCount.text);
    }

    [Fact]
    public void TheBannerShowsInTheShopAndGoesWithTheGame()
    {
        Do("scene 1");
        BannerView banner = AdmobManager.instance.bannerAD;
        Assert.True(banner.shown);
        Do("scene 0");
        Assert.False(banner.shown);
        // Only one ad manager exists after the reloads.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AdmobManager>());
    }

    [Fact]
    public void EachInterstitialCallShowsOne()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Do("press DisplayInterstitial", "press DisplayInterstitial");
        // Splitting on the phrase yields one more piece than it has occurrences.
        Assert.Equal(2, output.ToString().Split("Interstitial ad shown").Length - 1);
    }

    [Fact]
    public void TheRewardedVideoPlaysTenSecondsAfterTheStart()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        // The ad must appear between 9.9 and 10.1 seconds.
        Do("wait 9.9");
        Assert.DoesNotContain("Rewarded", output.ToString());
        Do("wait 0.2");
        Assert.Contains("Rewarded video ad shown: YOUR_REWARDED_VIDEO_AD_UNIT_ID", output.ToString());
        // Its handlers went when it closed, so another load plays nothing.
        RewardBasedVideoAd.Instance.LoadAd(new AdRequest.Builder().Build(), "again");
        Assert.DoesNotContain("again", output.ToString());
    }
}
