/*
 * Runs the skin-selection screen: a tap raycasts at the touch point and, for a skin, either
 * selects it, buys it with stars, or plays a "not enough stars" warning. State lives in
 * PlayerPrefs: "Skins" counts unlocked skins, "Stars" is the balance, and "Active" is the selected
 * skin id, where 0 means the first sprite. activeSprite remembers whose Outline is on, so only one
 * skin is outlined at a time. Start needs AdmobManager.instance to exist already, since it
 * requests a banner there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ClickManager : MonoBehaviour {

    public Camera cam;
    public GameObject notenoughstars;
    public Animation anim;
    public GameObject unlockParticles;
    public Color32 white;
    public Text skinsCount;
    public Text starText;
    Vector2 _mousePosition;
    public ScrollRect scroll;
    public SkinUnlocker sunlocker;
    GameObject activeSprite;
    public GameObject firstSprite;
    public AudioSource errorSound;
    public AudioSource unlockedSound;
    private void Start()
    {
        AdmobManager.instance.RequestBanner();
        if (!PlayerPrefs.HasKey("Skins"))
        {
            // The count starts at 1 because the first sprite is owned from the start.
            PlayerPrefs.SetInt("Skins", 1);
        }

        if (!PlayerPrefs.HasKey("Active"))
        {
            PlayerPrefs.SetInt("Active", 0);
        }

        if(PlayerPrefs.GetInt("Active") == 0)
        {
            activeSprite = firstSprite;
            activeSprite.GetComponent<Outline>().enabled = true;
        }
        else
        {
            // A stored id n maps to Skins[n - 1]; for example, id 3 outlines Skins[2]. Id 0 is
            // firstSprite, which is outside that list.
            activeSprite = sunlocker.Skins[PlayerPrefs.GetInt("Active")-1].gameObject;
            activeSprite.GetComponent<Outline>().enabled = true;
        }

        skinsCount.text = PlayerPrefs.GetInt("Skins")+" / 65";
        starText.text = PlayerPrefs.GetInt("Stars").ToString();
    }
    void Update()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Began)
            {
                _mousePosition = touch.position;

            }
            if (touch.phase == TouchPhase.Ended)
            {
                // A touch counts as a tap only if it ends within a squared distance of 10 pixels
                // of where it began, about 3.2 pixels, so a scroll swipe selects nothing.
                if ((_mousePosition - touch.position).sqrMagnitude <= 10)
                {
                    Vector2 rayPos = cam.ScreenToWorldPoint(touch.position);
                    // A zero-direction ray hits only a collider that contains the point itself.
                    RaycastHit2D hit = Physics2D.Raycast(rayPos, Vector2.zero);

                   

                    
                    if (hit.collider != null && hit.collider.GetComponent<SkinData>() != null)
                    {
                        SkinData data = hit.collider.GetComponent<SkinData>();

                        // The three checks each read Unlocked when they run. Because the select
                        // check comes before the purchase sets Unlocked, a skin bought by a tap is
                        // not selected by that same tap.
                        if(data.Unlocked == false && PlayerPrefs.GetInt("Stars") < data.price)
                        {
                            if(notenoughstars.activeSelf == false)
                            {
                                errorSound.Play();
                                notenoughstars.SetActive(true);
                                anim.Play();
                            }
                            else
                            {
                                // When the warning is already showing, Stop and then Play restart
                                // its animation from the beginning.
                                errorSound.Play();
                                anim.Stop();
                                anim.Play();
                            }
                            
                        }

                        if(data.Unlocked == true)
                        {
                            if(activeSprite != null)
                            {
                                activeSprite.GetComponent<Outline>().enabled = false;
                            }
                            hit.collider.gameObject.GetComponent<Outline>().enabled = true;
                            activeSprite = hit.collider.gameObject;

                            // Start reads this id back as index Id - 1 into sunlocker.Skins.
                            PlayerPrefs.SetInt("Active", data.Id);
                            
                        }
                        

                        // Stars are read again here. With 120 stars and a price of 100, the skin
                        // unlocks and the balance drops to 20.
                        if (data.Unlocked == false && PlayerPrefs.GetInt("Stars") >= data.price)
                        {
                            unlockedSound.Play();
                            data.Unlocked = true;
                            sunlocker.ShowUnlocked(hit.collider.transform, white);
                            GameObject particles = Instantiate(unlockParticles, hit.collider.transform.position, Quaternion.identity);
                            particles.GetComponent<ParticleSystem>().Play();
                            // Vertical scrolling stays off for 1.5 seconds while the unlock effect
                            // plays.
                            StartCoroutine(DisableScroll());
                            PlayerPrefs.SetInt("Skins", PlayerPrefs.GetInt("Skins") + 1);
                            skinsCount.text = PlayerPrefs.GetInt("Skins") + " / 65";
                            // The price is deducted only after the Skins count and its label have
                            // been updated.
                            PlayerPrefs.SetInt("Stars", PlayerPrefs.GetInt("Stars") - data.price);
                            starText.text = PlayerPrefs.GetInt("Stars").ToString();
                            sunlocker.SaveUnlockedSkins();
                        }
                    }

                    // The first sprite is matched by tag rather than SkinData, and selecting it
                    // stores id 0.
                    if(hit.collider != null && hit.collider.gameObject.CompareTag("FirstSprite"))
                    {
                        if (activeSprite != null)
                        {
                            activeSprite.GetComponent<Outline>().enabled = false;
                        }
                        hit.collider.gameObject.GetComponent<Outline>().enabled = true;
                        activeSprite = hit.collider.gameObject;

                        PlayerPrefs.SetInt("Active", 0); 
                    }

                }
            }
        }
    }

    /// <summary>
    /// Each run turns scrolling back on at its own 1.5-second mark, so an earlier run can re-enable
    /// scrolling while a later one is still waiting.
    /// </summary>
    IEnumerator DisableScroll()
    {
        scroll.vertical = false;
        yield return new WaitForSeconds(1.5f);
        scroll.vertical = true;
    }
}
