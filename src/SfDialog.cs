using UnityEngine;

public class SfDialog : MonoBehaviour
{
    private float currentTimescale;
    
    /// <summary>
    /// if true, time is frozen while the dialog exists
    /// </summary>
    public bool freezeTime = true;
    void Awake()
    {
        // Saves the scale before the first frozen Update so OnDestroy can restore it.
        currentTimescale = Time.timeScale;
        
    }
    void OnDestroy()
    {
        if (freezeTime)
            Time.timeScale = currentTimescale;
        
    }
    void Update()
    {
        if (freezeTime)
        {
            // Skipping zero keeps the saved scale from being overwritten with the freeze value the
            // dialog itself set on the previous frame.
            if (Time.timeScale!=0)
                currentTimescale = Time.timeScale;
            Time.timeScale = 0;
        }
    }
    
    /// <summary>
    /// Hides Component.BroadcastMessage so a message reaches every root object in the scene, not
    /// just this one's hierarchy.
    /// </summary>
    private void BroadcastMessage(string msg)
    {
        // find all gameobjects in level
        GameObject[] goArray = (GameObject[])FindObjectsOfType (typeof(GameObject));
            
            // loop through
            for (int i=0; i<goArray.Length; i++)
            {

                GameObject go = goArray [i];
            // if the go exists and is a root parent (so that we don't message the
            // same object more than once
            if (go && go.transform.parent == null) {
                    go.BroadcastMessage (msg, SendMessageOptions.DontRequireReceiver);
                }
            }
    }
    public virtual void triggerOnSfDialogConfirm()
    {
        Debug.Log ("triggerOnSfDialogConfirm");
        BroadcastMessage ("OnSfDialogConfirm");
        // Destroying triggers OnDestroy, which restores the time scale saved before the freeze.
        Destroy (this.gameObject);
    }
    
    public virtual void triggerOnSfDialogCancel()
    {
        Debug.Log ("triggerOnSfDialogCancel");
        BroadcastMessage ("OnSfDialogCancel");
        Destroy (this.gameObject);
    }
}
