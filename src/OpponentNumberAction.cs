/*
 * Button that steps the opponent count up or down, wrapping within 1 to MAX_OPP_NUMBER. For
 * example, with a maximum of 5, 5 % 5 + 1 gives 1.
 */
using UnityEngine;

public class OpponentNumberAction : ClickableGenericAction {

	public bool fwd = true;
	
	public override void ExecuteAction() {
		if(fwd) {
			currentConfig.opponentsNumber = currentConfig.opponentsNumber % CurrentConfig.MAX_OPP_NUMBER + 1;
		} else {
			currentConfig.opponentsNumber -= 1;
			// Stepping down from 1 wraps to the maximum.
			if(currentConfig.opponentsNumber == 0) currentConfig.opponentsNumber = CurrentConfig.MAX_OPP_NUMBER;
		}
	}
}
