using System;
using UnityEngine;

public class CarBrandAction : ClickableGenericAction
{
	public override void ExecuteAction ()
	{
		int enumCount = Enum.GetValues(typeof(CarBrand)).Length - 1;
		// Cycles brands from 1 to the last and wraps back to 1; the count leaves out DEFAULT.
		currentConfig.car = (CarBrand)((((int)currentConfig.car) % enumCount) + 1);
	}
}
