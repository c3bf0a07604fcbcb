using UnityEngine;

/// <summary>
/// Holds shared click and shift sources in static fields so menus can play them without a
/// reference; an enable adds new sources and replaces the statics, unless they are already this
/// object's.
/// </summary>
public class GlobalMenuAudio : MonoBehaviour {

  public AudioClip clickClip;
  public AudioClip shiftClip;
  
  public static AudioSource clickAudio;
  public static AudioSource shiftAudio;
 
  void OnEnable() {
    if (clickAudio && clickAudio.gameObject == gameObject) return;
    Debug.Log("GMAudio: setting up audio sources for clicks");
    clickAudio = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
    clickAudio.loop = false;
    clickAudio.playOnAwake = false;
    clickAudio.clip = clickClip;
    clickAudio.volume = 0.2f;
    clickAudio.pitch = 1.0f;
    
    shiftAudio = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
    shiftAudio.loop = false;
    shiftAudio.playOnAwake = false;
    shiftAudio.clip = shiftClip;
    shiftAudio.volume = 0.2f;
    shiftAudio.pitch = 1.0f;
  }
  
}
