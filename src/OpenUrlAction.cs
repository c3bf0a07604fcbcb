/*
 * Button that opens the url field, set per instance, through the platform's URL handler.
 */
using UnityEngine;

public class OpenUrlAction : ClickableGenericAction {

	public string url;

	public override void ExecuteAction ()
	{
		Application.OpenURL(url);
	}
}
