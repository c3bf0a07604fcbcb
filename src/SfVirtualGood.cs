/*
 * Holds inspector settings for one virtual good; its quantity is read from PlayerPrefs under a key
 * made from the game object's name.
 */
using UnityEngine;

public class SfVirtualGood : MonoBehaviour {
    public int initialQuantity = 0;
    public int vcUnitPrice = 0;
    
    public int maxQuantity = -1;
    
    public string title;
    public string description;
    public string gategory;
    
    public int type;
    
    public bool disableTracking;
    
    public int GetQuantity()
    {
        // GetInt returns 0 when nothing has been saved under this key.
        return PlayerPrefs.GetInt ("sf.vgq."+this.gameObject.name);
    }
}
