/*
 * Base for menu scripts. Start looks up the CurrentConfigHolder and keeps its CurrentConfig;
 * currentConfig stays null without one.
 */
using UnityEngine;

public abstract class GenericAction : MonoBehaviour
{
	[HideInInspector]
	public CurrentConfig currentConfig;
	
	public void Start ()
	{
		GameObject currentConfigHolder = GameObject.Find ("CurrentConfigHolder");
	
		if (currentConfigHolder != null)
			currentConfig = currentConfigHolder.GetComponent (typeof(CurrentConfig)) as CurrentConfig;
	}
}
