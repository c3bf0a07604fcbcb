/*
 * Shows the driver's name beside its car. In LateUpdate the car's position is projected into the
 * main camera's viewport and shifted by a fixed offset, and the GUIText label and its GUITexture
 * background are moved and sized to match. In split-screen mode the screen label is hidden, and
 * two TextMesh labels read Me or The Opponent depending on this car's half, or the driver name
 * when it has neither. DisableLabels turns everything off and stops the updates.
 */
using UnityEngine;

public class CarLabelScript : MonoBehaviour {

	public GUIText label;
	public GUITexture background;
	
	private Camera mainCamera;
	private Rect backgroundArea;
	private Vector3 carPos;
	private CarScript cs;
    public TextMesh upperLabel, lowerLabel;
    public Transform upperLabelBack, lowerLabelBack;
    /// <summary>
    /// In viewport units, so the label sits 1% of screen width right and 6% of height up from the
    /// car.
    /// </summary>
    private Vector3 viewportOffset = new Vector3(.01f, .06f, 0);

	[HideInInspector]
	public StartScript start;

	// Use this for initialization
	void Start () {	
		// Start needs CarScript on the same object, because start, color and name all come from
		// it.
		cs = transform.GetComponent(typeof(CarScript)) as CarScript;
		start = cs.start;
		
		//finds the only active camera and sets it as main backup camera
		mainCamera = Camera.mainCamera;
		
		label.material.color = cs.driver.color;
		label.text = cs.driver.name;

        if(MainHud.NO_HUD)
            label.enabled = false;
		
		// The background is shrunk and placed at the origin so that only pixelInset, set in
		// AdjustLabel, decides where it is drawn.
		background.transform.localScale = new Vector3(0.001f, 0.001f, 1);
		background.transform.position = new Vector3(0, 0, 0);
		background.transform.rotation = Quaternion.identity;

        if (MainHud.NO_HUD)
            background.enabled = false;

        if (start.currentConfig.multiplayerMode == MultiplayerMode.SplitScreen)
        {
            if (cs.ssHalf == SplitScreenHalf.Lower)
            {
                addLowerLabel("Me");
                addUpperLabel("The Opponent");
            }
            else if (cs.ssHalf == SplitScreenHalf.Upper)
            {
                addLowerLabel("The Opponent");
                addUpperLabel("Me");
            }
            else
            {
                addLowerLabel(cs.driver.name);
                addUpperLabel(cs.driver.name);
            }
            label.enabled = background.enabled = false;
        }
	}

    /// <summary>
    /// Sets text and color to lower label, resizing its background according to the size of the label's text
    /// </summary>
    private void addLowerLabel(string labelText)
    {
        lowerLabel.text = labelText;
        lowerLabel.renderer.material.color = cs.driver.color;
        // Shifts the back left by twice the text extents plus 0.1 and makes it twice the extents
        // plus 0.2 wide; for example, extents 0.5 give a shift of -1.1 and a width of 1.2.
        // Translate is cumulative, so this only works once per label.
        lowerLabelBack.Translate(-lowerLabel.renderer.bounds.extents.x * 2f - 0.1f, 0, 0);
        lowerLabelBack.localScale = new Vector3(lowerLabel.renderer.bounds.extents.x * 2f + 0.2f,
            lowerLabelBack.localScale.y, lowerLabelBack.localScale.z);
    }

    /// <summary>
    /// Sets text and color to upper label, resizing its background according to the size of the label's text
    /// </summary>
    private void addUpperLabel(string labelText)
    {
        upperLabel.text = labelText;
        upperLabel.renderer.material.color = cs.driver.color;
        upperLabelBack.Translate(-upperLabel.renderer.bounds.extents.x * 2f - 0.1f, 0, 0);
        upperLabelBack.localScale = new Vector3(upperLabel.renderer.bounds.extents.x * 2f + 0.2f,
            upperLabelBack.localScale.y, upperLabelBack.localScale.z);
    }

    public void DisableLabels()
    {
        label.enabled = false;
        background.enabled = false;
        if (start.currentConfig.multiplayerMode == MultiplayerMode.SplitScreen
            && cs.isAI)
        {
            upperLabel.gameObject.active = lowerLabel.gameObject.active = false;
            upperLabelBack.gameObject.active = lowerLabelBack.gameObject.active = false;
        }
        enabled = false;
    }
	
	void LateUpdate () {
        
        carPos = mainCamera.WorldToViewportPoint(transform.rigidbody.position);
        carPos += viewportOffset;
		AdjustLabel();
	}
	
	void AdjustLabel () {

		label.transform.position = carPos;
		label.transform.Rotate (Vector3.forward, 90f);


		Rect labelArea = label.GetScreenRect();
        // Converts viewport position to pixels. The box starts 6 px left of and 4 px above the
        // anchor, is 14 px wider than the text, and has a negative height so it extends down by
        // the text height plus 8.
        backgroundArea.x = mainCamera.pixelWidth * carPos.x - 6f;
        backgroundArea.y = (mainCamera.pixelHeight * carPos.y + 4f);
        backgroundArea.width = labelArea.width + 14f;
        backgroundArea.height = -labelArea.height - 8f;
        background.pixelInset = backgroundArea;
        
        background.transform.position = new Vector3(0, 0, 0);
        background.transform.rotation = Quaternion.identity;
	}
}
