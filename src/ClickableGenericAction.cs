/*
 * Base for touchable menu buttons. Each frame it reads the first touch. A touch that begins on
 * this object's collider tints the button, plays the click sound and runs the subclass's
 * ExecuteAction. When the touch ends, the button's colour is restored.
 */
using UnityEngine;

public abstract class ClickableGenericAction : GenericAction
{
	public abstract void ExecuteAction();
	public bool clickAnimation = true;
	
	private static int menuLayerMask = 0x00001000;
	private static Color HIT_COLOR = new Color(0.7f, 0.7f, 0.7f, 1);
	/// <summary>
	/// Starts equal to HIT_COLOR, so UnclickButton changes nothing until a click has stored the
	/// real colour.
	/// </summary>
	private Color colorBuffer = HIT_COLOR;
	
	public void Update() {
		bool clicked = false;
		bool untouched = false;
		Vector3 touchPosition = Vector3.zero;
		
		if (Input.touches.Length > 0) {
			var touch = Input.touches[0];
			
			if (touch.phase == TouchPhase.Began && !currentConfig.executingMenuAction)  {
				touchPosition = touch.position;
				clicked = true;
			} else if (touch.phase == TouchPhase.Began && currentConfig.executingMenuAction) {
				Debug.LogWarning("COUGHT menu touch during action!");
			} else if (touch.phase == TouchPhase.Ended) {
				touchPosition = touch.position;
				untouched = true;
			}
		} 
		
		RaycastHit mainHit;
		if (clicked && collider.enabled && collider.Raycast(Camera.main.ScreenPointToRay(touchPosition), out mainHit, float.PositiveInfinity)) {
			if (clickAnimation) {
				colorBuffer = renderer.material.color;
				renderer.material.color = HIT_COLOR;
			}
		
			GlobalMenuAudio.clickAudio.Play();
			// The flag is true only while ExecuteAction runs.
			currentConfig.executingMenuAction = true;
			ExecuteAction();
			currentConfig.executingMenuAction = false;
		} else if (untouched) {
			UnclickButton();
		}
	}
	
	public void UnclickButton () {
		if (clickAnimation && colorBuffer != HIT_COLOR) {
			renderer.material.color = colorBuffer;
		}
	}
}
