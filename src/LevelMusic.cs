using UnityEngine;

public class LevelMusic : MonoBehaviour {

  public void SetupLevelMusic(CurrentConfig currentConfig) {
    // Listener volume scales every source, so the effects volume is applied globally here.
    AudioListener.volume = currentConfig.fxVolume;
    // The reason we ignore listener volume is because all the other sounds in the game
    // are AudioSource objects created at runtime, so they don't get this special component
    // and the default behaviour of Unity is to mute sources which don't have it...
    if (transform.audio != null) {
      transform.audio.ignoreListenerVolume = true;
      transform.audio.volume = currentConfig.musicVolume;
    }
  }
  
}
