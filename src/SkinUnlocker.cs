using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the bought skins in PlayerPrefs, one "Skin" + Id key each, and shows them as owned when
/// the shop opens.
/// </summary>
public class SkinUnlocker : MonoBehaviour {

    public List<SkinData> Skins = new List<SkinData>();
    public Color32 white;

    // Awake runs before ClickManager's Start reads the skins.
    private void Awake()
    {
        foreach (SkinData skin in Skins)
        {
            if (PlayerPrefs.GetInt("Skin" + skin.Id) == 1)
            {
                skin.Unlocked = true;
                ShowUnlocked(skin.transform, white);
            }
        }
    }

    public void SaveUnlockedSkins()
    {
        foreach (SkinData skin in Skins)
        {
            PlayerPrefs.SetInt("Skin" + skin.Id, skin.Unlocked ? 1 : 0);
        }
    }

    /// <summary>
    /// Removes the lock and price children and gives the picture its bought look.
    /// </summary>
    public void ShowUnlocked(Transform skin, Color32 white)
    {
        // Destroy takes effect at the end of the frame. So GetChild(2) and GetChild(0) below still
        // refer to the original children, and the indices do not shift.
        Destroy(skin.GetChild(1).gameObject);
        Destroy(skin.GetChild(2).gameObject);
        RectTransform picture = skin.GetChild(0).GetComponent<RectTransform>();
        picture.GetComponent<Image>().color = white;
        picture.anchoredPosition = new Vector2(0, 0);
        picture.sizeDelta = new Vector2(152, 105);
        skin.GetChild(0).GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(180, 110);
    }
}
