/*
 * Builds a level, plays screen fades, lets the player draw lines by dragging, tracks progress and
 * toggles music and sound. Awake reads the level and audio settings from PlayerPrefs and fits the
 * camera. Start spawns rows of platforms, obstacles and stars down the negative y axis, places the
 * win object, applies the chosen skin and starts the fade-in after half a second. Update runs the
 * three fades on one shared timer, starts play on the first press after the fade-in, and stretches
 * a line sprite from the press point to the pointer. It relies on PlayerController.instance,
 * SoundManager.instance and AdmobManager.instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Collections;

public class GameManager : MonoBehaviour
{

    /// <summary>
    /// Row i sits at y = i * heighOffset, so with 20 rows at -5 the last row is at -95.
    /// </summary>
    int spawnNumber = 20;
    float heighOffset = -5;
    public GameObject squares;
    public GameObject shakers;
    public List<GameObject> obstaclePrefabs = new List<GameObject>();
    /// <summary>
    /// Random.Range(0, 2) with ints returns 0 or 1, picking one of these two tilts.
    /// </summary>
    int[] tiltAngles = { 30, -30 };
    public Camera cam;
    /// <summary>
    /// Each release lowers this by 2 while it is above 1, so 5 goes to 3 and then to 1, where it
    /// stops.
    /// </summary>
    public int numberofLines = 5;
    public GameObject winPrefab;
    private GameObject lastObstacle;
    public Transform spriteLine;

    Vector2 startPosition;

    Transform selectedSprite;
    public int totalScore;
    public int currentlevel;
    int nextlevel;
    public Text currentlvltxt, nextleveltxt;
    float mapLength;
    public GameObject player;
    GameObject winIns;
    public Slider slider;
    public Image fadeimage1, fadeimage2;
    /// <summary>
    /// All three fades add 0.1 to this per frame and reset it to 0 when done, so a fade lasts
    /// roughly ten frames, tied to the frame rate.
    /// </summary>
    float time = 0;
    bool startFade;
    RectTransform rect, rect2;

    public RectTransform EmoteRect;
    public RectTransform DashRect;

    bool fadeOut;
    public bool gameStart;
    public GameObject UICanvas;
    Vector2 screenSize;
    float emotepos, dashpos;
    public GameObject star;

    public List<Sprite> skins = new List<Sprite>();

    public GameObject skinManager;
    bool startFadeToSkins;

    public GameObject TopCanvas;

    AudioSource lineSound;

    public Image musicimg;
    public Image soundimg;

    public Sprite noMusic;
    public Sprite noSound;
    public Sprite Sound;
    public Sprite musicSprite;
    bool canStartNow;

    
    private void Awake()
    {
        if (!PlayerPrefs.HasKey("Level"))
        {
            PlayerPrefs.SetInt("Level", 1);
        }
        
        currentlevel = PlayerPrefs.GetInt("Level");
        nextlevel = currentlevel + 1;
        currentlvltxt.text = currentlevel.ToString();
        nextleveltxt.text = nextlevel.ToString();
        // The orthographic size is half the view height, which makes the visible width always 3
        // world units. At 1080x1920 the height is 5.333 and the size is 2.667.
        float viewHeight = Screen.height * 3 / (float)Screen.width;
        cam.orthographicSize = viewHeight/2;

        if (!PlayerPrefs.HasKey("SoundVolume"))
        {
            PlayerPrefs.SetInt("SoundVolume", 1);
        }

        // MusicVolume gets no default here, and GetInt returns 0 for a missing key, so music
        // starts paused until MuteMusic has stored a 1.
        if (PlayerPrefs.GetInt("MusicVolume") == 0)
        {
            SoundManager.instance.music.Pause();
            SoundManager.instance.music.volume = 0;
            musicimg.sprite = noMusic;
        }

        if (PlayerPrefs.GetInt("SoundVolume") == 0)
        {
            // AudioListener.pause silences audio globally instead of changing each source.
            AudioListener.pause = true;
            soundimg.sprite = noSound;
        }
        else
        {
            AudioListener.pause = false;
        }

    }

    void Start()
    {
        // Removes the banner shown by the skins screen once this scene starts.
        if (AdmobManager.instance.bannerAD != null)
        {
            AdmobManager.instance.bannerAD.Destroy();
        }


        // Rows 0-5 are flat squares, 6-10 tilted squares, 11-15 flat shakers and 16-19 tilted
        // shakers, each with an obstacle just below. For example, row 7 sits at y = -35 with its
        // obstacle at -36 and a possible star at -37.5.
        for (int i = 0; i < spawnNumber; i++)
        {
            if (i <= 5)
            {
                Instantiate(squares, new Vector2(0, i * heighOffset), Quaternion.identity);
                Instantiate(obstaclePrefabs[Random.Range(0, obstaclePrefabs.Count)], new Vector2(0, i * heighOffset - 0.275f), Quaternion.identity);
            }
            if (i > 5 && i <= 10)
            {
                Instantiate(squares, new Vector2(0, i * heighOffset), Quaternion.Euler(0, 0, tiltAngles[Random.Range(0, 2)]));
                Instantiate(obstaclePrefabs[Random.Range(0, obstaclePrefabs.Count)], new Vector2(0, i * heighOffset - 1f), Quaternion.identity);

                // Random.value lies in [0, 1], so a star appears on roughly 30% of these rows.
                if (Random.value <= 0.3)
                {
                    Instantiate(star, new Vector2(Random.Range(-1f, 1f), i * heighOffset - 2.5f), Quaternion.identity);
                }
            }
            if (i > 10 && i <= 15)
            {
                Instantiate(shakers, new Vector2(0, i * heighOffset), Quaternion.identity);
                Instantiate(obstaclePrefabs[Random.Range(0, obstaclePrefabs.Count)], new Vector2(0, i * heighOffset - 0.4f), Quaternion.identity);

                if (Random.value <= 0.3)
                {
                    Instantiate(star, new Vector2(Random.Range(-1f, 1f), i * heighOffset - 2.5f), Quaternion.identity);
                }
            }

            if (i > 15)
            {
                Instantiate(shakers, new Vector2(0, i * heighOffset), Quaternion.Euler(0, 0, tiltAngles[Random.Range(0, 2)]));
                lastObstacle = Instantiate(obstaclePrefabs[Random.Range(0, obstaclePrefabs.Count)], new Vector2(0, i * heighOffset - 1.05f), Quaternion.identity);


                
                if (Random.value <= 0.3)
                {
                    Instantiate(star, new Vector2(Random.Range(-1f, 1f), i * heighOffset - 2.5f), Quaternion.identity);
                }
            }
            // Only rows above 15 assign lastObstacle, so spawnNumber must be at least 17. The last
            // obstacle gets the "Neutral" tag and layer 9, and the win object goes one row lower, at
            // y = -100.
            if (i == spawnNumber - 1)
            {

                lastObstacle.tag = "Neutral";
                lastObstacle.layer = 9;

                winIns = Instantiate(winPrefab, new Vector2(0, i * heighOffset + heighOffset), Quaternion.identity);
            }
        }

        if(!PlayerPrefs.HasKey("Active"))
        {
            PlayerPrefs.SetInt("Active", 0);
        }

        if (PlayerPrefs.GetInt("Active") == 0)
        {
            skinManager.GetComponent<SpriteRenderer>().sprite = null;
        }
        else
        {
            // Same mapping as the skins screen: id n uses skins[n - 1], and id 0 clears the
            // sprite.
            skinManager.GetComponent<SpriteRenderer>().sprite = skins[PlayerPrefs.GetInt("Active")-1];
        }

        lineSound = GetComponent<AudioSource>();

        // With the win object at -100, mapLength is -99, which the progress slider divides by.
        mapLength = winIns.transform.position.y + 1;

        rect = fadeimage1.GetComponent<RectTransform>();
        rect2 = fadeimage2.GetComponent<RectTransform>();
        // Both fade panels start at half the screen height each, covering the screen; the fade-out
        // shrinks them to zero.
        rect.sizeDelta = new Vector2(0, Screen.height / 2);
        rect2.sizeDelta = new Vector2(0, Screen.height / 2);

        emotepos = EmoteRect.anchoredPosition.y;
        dashpos = DashRect.anchoredPosition.y;

        // These are half the visible width and height in world units, 1.5 and 2.667 at 1080x1920.
        screenSize.x = Vector2.Distance(cam.ScreenToWorldPoint(new Vector2(0, 0)), cam.ScreenToWorldPoint(new Vector2(Screen.width, 0))) * 0.5f;
        screenSize.y = Vector2.Distance(cam.ScreenToWorldPoint(new Vector2(0, 0)), cam.ScreenToWorldPoint(new Vector2(0, Screen.height))) * 0.5f;

        Invoke("FadeOut", 0.5f);

        
    }

    void FadeOut()
    {
        fadeOut = true;
    }

    private void Update()
    {
        if (PlayerController.instance.gameEnd)
        {
            // The flag is cleared at once, so the lose-canvas coroutine starts only once per game
            // end.
            StartCoroutine(SetCanvas());
            PlayerController.instance.gameEnd = false;
        }
        if (startFade)
        {
            time += 0.1f;

            // Lerp clamps t to [0, 1], so a timer that passes 1 holds the end value.
            rect.sizeDelta = Vector2.Lerp(Vector2.zero, new Vector2(0, Screen.height/2), time);
            rect2.sizeDelta = Vector2.Lerp(Vector2.zero, new Vector2(0, Screen.height / 2), time);

            // Each frame lerps from the current position toward the saved one, closing a growing
            // share of the gap, and arrives when time reaches 1.
            EmoteRect.anchoredPosition = Vector2.Lerp(new Vector2(0, EmoteRect.anchoredPosition.y), new Vector2(0, emotepos), time);
            DashRect.anchoredPosition = Vector2.Lerp(new Vector2(0, DashRect.anchoredPosition.y), new Vector2(0, dashpos), time);
            if (time > 1f)
            {
                startFade = false;
                time = 0;
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }
        if (startFadeToSkins)
        {
            time += 0.1f;

            rect.sizeDelta = Vector2.Lerp(Vector2.zero, new Vector2(0, Screen.height / 2), time);
            rect2.sizeDelta = Vector2.Lerp(Vector2.zero, new Vector2(0, Screen.height / 2), time);

            EmoteRect.anchoredPosition = Vector2.Lerp(new Vector2(0, EmoteRect.anchoredPosition.y), new Vector2(0, emotepos), time);
            DashRect.anchoredPosition = Vector2.Lerp(new Vector2(0, DashRect.anchoredPosition.y), new Vector2(0, dashpos), time);
            
            if (time > 1f)
            {
                startFadeToSkins = false;
                time = 0;
                // Loads the next scene in build order, so the skins scene must follow this one in
                // the build list.
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
            }
        }

        if (fadeOut)
        {
            time += 0.1f;

            rect.sizeDelta = Vector2.Lerp(new Vector2(0, Screen.height / 2), Vector2.zero,time);
            rect2.sizeDelta = Vector2.Lerp(new Vector2(0, Screen.height / 2), Vector2.zero, time);

            // Moves the buttons in world space to y = 1.5 ± (screenSize.y + 0.425). With a half
            // height of 2.667 that gives 4.592 and -1.592.
            EmoteRect.position = Vector2.Lerp(new Vector2(0, EmoteRect.position.y), new Vector2(0, 1.5f + screenSize.y + 0.425f), time);
            DashRect.position = Vector2.Lerp(new Vector2(0, DashRect.position.y), new Vector2(0, 1.5f - screenSize.y - 0.425f), time);

            if (time > 1f)
            {
                fadeOut = false;
                time = 0;
                // Play cannot start until the fade-in has finished.
                canStartNow = true;
            }
        }

        if (player != null)
        {
            // This reduces to round(y / mapLength * 100): y = 0 gives 0, y = -49.5 gives 50 and y
            // = -99 gives 100.
            slider.value = Mathf.Round((1 - ((mapLength - player.transform.position.y) / mapLength)) * 100);
        }

        Vector3 mousePosition = Input.mousePosition;
        // Sets the depth to the camera's distance from the z = 0 plane before converting.
        mousePosition.z = -cam.transform.position.z;
        Vector2 mouseWorldPosition = cam.ScreenToWorldPoint(mousePosition);


        // touches[0] is read only when a touch exists, so a press that starts over UI draws
        // nothing and does not start the game.
        if ((Input.touchCount == 0 || EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId) == false) && Input.GetMouseButton(0))
        {
           
            // The press that starts the game also creates the first line on the next step.
            if (!gameStart && canStartNow)
            {
                gameStart = true;
                player.GetComponent<Rigidbody2D>().simulated = true;
                UICanvas.SetActive(true);
                TopCanvas.SetActive(false);
            }
            if (Input.GetMouseButtonDown(0))
            {
                CreateRectangle(mouseWorldPosition);
            }
            // A press that began on UI, or before this scene loaded, has no line to stretch.
            if (selectedSprite != null)
            {
                UpdateRectangle(mouseWorldPosition);
            }
        }

        if (Input.GetMouseButtonUp(0) && gameStart == true)
        {
            lineSound.Play();
            selectedSprite = null;
            if (numberofLines > 1)
            {
                numberofLines -= 2;
            }
        }


    }
    void CreateRectangle(Vector2 mouseWorldPosition)
    {
        // The press point becomes the fixed end of the line.
        selectedSprite = Instantiate(spriteLine, mouseWorldPosition, Quaternion.identity);
        startPosition = mouseWorldPosition;
    }

    /// <summary>
    /// For a start of (0,0) and a pointer at (3,4): the size is (3,4), the center is (1.5,2), the x
    /// scale becomes 5 and the right axis becomes (0.6,0.8).
    /// </summary>
    void UpdateRectangle(Vector2 mouseWorldPosition)
    {
        Vector2 size = mouseWorldPosition - startPosition;

        Vector2 center = startPosition + size * 0.5f;

        Vector3 currentRectSize = selectedSprite.localScale;

        currentRectSize.x = size.magnitude;

        selectedSprite.position = center;

        selectedSprite.localScale = currentRectSize;

        selectedSprite.right = size.normalized;
    }

    public void RestartScene()
    {
        // Hides the lose screen, then the fade-in reloads this scene.
        PlayerController.instance.loseCanvas.SetActive(false);
        startFade = true;
    }

    IEnumerator SetCanvas()
    {
        // The lose screen appears one second after the game ends.
        yield return new WaitForSeconds(1);
        PlayerController.instance.loseCanvas.SetActive(true);

    }

    public void ChangeToSkin()
    {
        
        startFadeToSkins = true;
    }

    public void MuteMusic()
    {

        // A stored 1 mutes; a 0 or a missing key unmutes and stores 1.
        if (PlayerPrefs.GetInt("MusicVolume") == 1)
        {
            musicimg.sprite = noMusic;
            SoundManager.instance.music.Pause();
            SoundManager.instance.music.volume = 0;
            PlayerPrefs.SetInt("MusicVolume", 0);
        }
        else 
        {
            musicimg.sprite = musicSprite;
            SoundManager.instance.music.UnPause();
            SoundManager.instance.music.volume = 1;
            PlayerPrefs.SetInt("MusicVolume", 1);
        }
    }

    public void MuteSound()
    {
        
        // Same toggle for all sound, using the global AudioListener pause.
        if (PlayerPrefs.GetInt("SoundVolume") == 1)
        {
            soundimg.sprite = noSound;
            AudioListener.pause = true;
            PlayerPrefs.SetInt("SoundVolume", 0);
        }
        else
        {
            soundimg.sprite = Sound;
            AudioListener.pause = false;
            PlayerPrefs.SetInt("SoundVolume", 1);
        }
    }




}
