using UnityEngine;

/// <summary>Display FPS.</summary>
public class FpsScript : MonoBehaviour
{
	/// <summary>Text for the GUI.</summary>
	private static string KEYS_INFO = "Drive: WSAD/Arrows. Esc to quit. Backspace to restart.";
	
	/// <summary>How often should the number update; in seconds.</summary>
	public float updateInterval = 0.5f;
	
	/// <summary>Accumulated framerate during update interval.</summary>
	private float accum;
	
	/// <summary>How many frames occur during interval.</summary>
	private int frames;
	
	/// <summary>Time left in the current interval.</summary>
	private float timeleft;
	
	/// <summary>Text for the FPS.</summary>
	private GUIText fpsText;
	
	private void Start()
	{
		fpsText = guiText;
		fpsText.text = KEYS_INFO;
		timeleft = updateInterval;
	}
	
	private void Update()
	{
		timeleft -= Time.deltaTime;
		// timeScale over the scaled frame time is this frame's rate in real frames per second.
		accum += Time.timeScale / Time.deltaTime;
		frames++;
		
		if (timeleft <= 0f)
		{
			fpsText.text = (accum / frames).ToString("F1") + " FPS\n" + KEYS_INFO;
			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
		}
	}
}
