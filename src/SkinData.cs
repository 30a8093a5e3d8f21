using UnityEngine;

/// <summary>
/// One shop item. Id n is the item at SkinUnlocker.Skins[n-1]; choosing it stores n as "Active".
/// </summary>
public class SkinData : MonoBehaviour {

    public bool Unlocked;
    public int price;
    public int Id;
}
