using System;
using UnityEngine;

public class CarBrandAction : ClickableGenericAction
{
	public override void ExecuteAction ()
	{
		int enumCount = Enum.GetValues(typeof(CarBrand)).Length;
		// Cycles brands from 1 to the last and wraps back to 1; assumes brand values run 1..count.
		currentConfig.car = (CarBrand)((((int)currentConfig.car) % enumCount) + 1);
	}
}
