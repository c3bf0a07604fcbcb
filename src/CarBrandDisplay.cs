/*
 * Shows the selected car brand's enum name on this object's TextMesh and refreshes it every frame.
 */
using UnityEngine;

public class CarBrandDisplay : GenericAction
{
	private TextMesh carBrandDisplay;

	private void Start ()
	{
		base.Start ();
		carBrandDisplay = base.transform.GetComponent(typeof(TextMesh)) as TextMesh;
		carBrandDisplay.text = currentConfig.car.ToString ();
	}

	private void Update ()
	{
		carBrandDisplay.text = currentConfig.car.ToString ();	
	}
}
