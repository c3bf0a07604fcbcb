using UnityEngine;

/// <summary>
/// A menu panel about the chosen car and track: its start buttons work only when both are
/// available and unlocked, and it shows the car's handling.
/// </summary>
public abstract class ContentManagement : GenericAction {

	private Component[] startButtons;

	/// <summary>
	/// Finds every start button on the panel, shown or not.
	/// </summary>
	public void SetupButtons() {
		startButtons = GetComponentsInChildren(typeof(RunGameGenericAction), true);
	}

	/// <summary>
	/// Greys the start buttons and takes their colliders away otherwise, as StartOFTrialAction
	/// greys itself.
	/// </summary>
	public void ShowCorrectButtons() {
		bool usable = Car.isAvailable(currentConfig) && TrackScript.isAvailable(currentConfig)
			&& !Car.isLocked(currentConfig) && !TrackScript.isLocked(currentConfig);
		foreach (Component button in startButtons) {
			button.renderer.material.color = usable ? Color.white : Color.gray;
			button.collider.enabled = usable;
		}
	}

	/// <summary>
	/// Writes the chosen car's properties on the panel's HandlingDisplay.
	/// </summary>
	public void AdjustHandlingDifficulty() {
		TextMesh handling = transform.FindChild("HandlingDisplay").GetComponent(typeof(TextMesh)) as TextMesh;
		CarBrand car = currentConfig.car;
		handling.text = "Power: " + Car.getPowerProperty(car) + "\nMass: " + Car.getMassProperty(car)
			+ "\nGrip: " + Car.getGripProperty(car) + "\nTop speed: " + Car.getTopSpeedProperty(car);
	}
}
