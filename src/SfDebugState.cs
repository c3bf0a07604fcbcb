/*
 * Holds inspector switches and output fields for debug values of currency, a virtual good and time
 * scale; on Start it clears switchedOn and destroys its own game object.
 */
using UnityEngine;

public class SfDebugState : MonoBehaviour {
	
	public bool switchedOn = true;
	public bool debugConfigVc = true;
	public string debugConfigVgUid = string.Empty;
	private float debugConfigInterval = 2f;
	
	public	bool debugClearSavedData;
	
	public	int	outCurrencyAmount;
	public	int	outVgQuantity;
	public	float	outTimeScale;
	
	private Sparrow	_lc;
	private SfVirtualGood	_vg;
	private	string	_vgcached;
	
	void Awake()
	{
	}
				
	void Start ()
	{
		switchedOn = false;
	    	if (!switchedOn)
	    {
			Destroy (this.gameObject);
			return;
		}
	}


	
	void OnDestroy()
	{
	}
}
