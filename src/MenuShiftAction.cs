/*
 * Slides one menu plane off screen and another on when a button is clicked, animating frame by
 * frame in Update. StartShifting records the outgoing and incoming planes, places the incoming one
 * at the side and arms a counter. Each Update then eases both planes, and optionally a title,
 * until the counter runs out. After that the outgoing root is hidden and PostShiftAction runs as a
 * hook for subclasses.
 */
using UnityEngine;

public class MenuShiftAction : ClickableGenericAction {
    /// <summary>
    /// True while a shift animation is running; while it is set, Update animates instead of calling
    /// the base Update.
    /// </summary>
    private bool change = false;
    private Transform originPlane, targetPlane;
    /// <summary>
    /// Frame counter for the animation: it starts at -HALF_LENGTH and the shift ends once it passes
    /// HALF_LENGTH + OFFSET_LENGTH, which is 36 frames from -15 to 20.
    /// </summary>
    private int cnt = 0;
    public Transform targetMenu;
    public MenuShiftMode mode;
    public Transform targetTitle;
    public bool removeTitle = false;
    public Transform carChooserElement;
    public Transform trackChooserElement;
    public Transform difficultyMeterElement;
    
    /// <summary>
    /// Horizontal distance at which the hidden planes sit to either side of the centre.
    /// </summary>
    private static float SIDE_DISPLACEMENT = 60f;
    private static Vector3 CENTRAL_POSITION = Vector3.zero;
    private static Vector3 LEFT_POSITION = new Vector3(-SIDE_DISPLACEMENT, 0f, 0f);
    private static Vector3 RIGHT_POSITION = new Vector3(+SIDE_DISPLACEMENT, 0f, 0f);
    
    /// <summary>
    /// Small overshoot past the centre that the incoming plane reaches before it settles back.
    /// </summary>
    private static float SIDE_OFFSET = 1f;
    private static Vector3 LEFT_OFFSET = new Vector3(-SIDE_OFFSET, 0f, 0f);
    private static Vector3 RIGHT_OFFSET = new Vector3(+SIDE_OFFSET, 0f, 0f);
    
    /// <summary>
    /// HALF_LENGTH frames cover each half of the eased slide and OFFSET_LENGTH frames cover the
    /// settle from the overshoot to the centre; frames are Update calls, so the duration follows
    /// the frame rate.
    /// </summary>
    private static int HALF_LENGTH = 15;
    private static int OFFSET_LENGTH = 5;
    
    private static Vector3 TITLE_START_POSITION = new Vector3(0f, 60f, 0f);
    private static Vector3 TITLE_FINAL_POSITION = new Vector3(0f, 14.2f, 0f);
    
    public override void ExecuteAction() {
        // Uses the root of this button's hierarchy as the outgoing plane, so the whole menu
        // containing the button slides away.
        StartShifting(transform.root, targetMenu, mode);
    }
    
    /// <summary>
    /// Hook run once after the shift finishes and the outgoing root is deactivated; it is empty
    /// here.
    /// </summary>
    public virtual void PostShiftAction() {}
    
    protected void StartShifting(Transform origin, Transform target, MenuShiftMode dir) {
        mode = dir;
        originPlane = origin;
        targetPlane = target;
        // Reparents the shared chooser elements to the incoming plane so they move with it.
        if(carChooserElement) carChooserElement.parent = targetPlane;
        if(trackChooserElement) trackChooserElement.parent = targetPlane;
        if(difficultyMeterElement) difficultyMeterElement.parent = targetPlane;
        
        // Right brings the new plane in from the right while the old one leaves to the left; Left
        // does the reverse.
        if(mode == MenuShiftMode.Right) {
            targetPlane.position = RIGHT_POSITION;
        } else {
            targetPlane.position = LEFT_POSITION;
        }
        cnt = -HALF_LENGTH;
        targetPlane.gameObject.SetActiveRecursively(true);
        if(targetTitle && !removeTitle) {
            targetTitle.gameObject.SetActiveRecursively(true);
            targetTitle.position = TITLE_START_POSITION;
        }
        change = true;
        // If the incoming plane has a CarSelectButtonOk child, that button's shift target is
        // pointed back at the plane being left, so the button returns here.
        Transform okAction = targetPlane.FindChild("CarSelectButtonOk");
        if(okAction) {
            (okAction.GetComponent(typeof(MenuShiftAction)) as MenuShiftAction).targetMenu = originPlane;
        }

        GlobalMenuAudio.shiftAudio.Play();
    }
    
    
    
    void Update() {
        if (change) {
            currentConfig.executingMenuAction = true;
            // Eased progress cf is (1 - |cnt|/15)^4 * 0.5, which rises from 0 at cnt = -15 to 0.5
            // at cnt = 0. For positive cnt it is mirrored as 1 minus that value, reaching 1 at cnt
            // = 15. Past 15 the formula gives values just under 1, about 0.994 at cnt = 20.
            float cf = Mathf.Pow(1f - Mathf.Abs((float)cnt / HALF_LENGTH), 4f) * 0.5f;
            if (cnt > 0) cf = 1f - cf;
            if (mode == MenuShiftMode.Right) {
                originPlane.position = Vector3.Lerp(CENTRAL_POSITION, LEFT_POSITION, cf);
                // Up to cnt = 15 the new plane eases from the side to one unit past the centre.
                // Over the last five frames it moves linearly back with t = (cnt - 15) / 5, from
                // 0.2 to 1, ending exactly at the centre.
                if (cnt <= HALF_LENGTH)
                    targetPlane.position = Vector3.Lerp(RIGHT_POSITION, LEFT_OFFSET, cf);
                else
                    targetPlane.position = Vector3.Lerp(LEFT_OFFSET, CENTRAL_POSITION, (float)(cnt - HALF_LENGTH) / OFFSET_LENGTH);
            } else {
                originPlane.position = Vector3.Lerp(CENTRAL_POSITION, RIGHT_POSITION, cf);
                if (cnt <= HALF_LENGTH)
                    targetPlane.position = Vector3.Lerp(LEFT_POSITION, RIGHT_OFFSET, cf);
                else
                    targetPlane.position = Vector3.Lerp(RIGHT_OFFSET, CENTRAL_POSITION, (float)(cnt - HALF_LENGTH) / OFFSET_LENGTH);
            }
            
            // Now move the title
            if(targetTitle) {
                // With removeTitle the title slides from its final position back out to the start
                // position instead of into place.
                if(removeTitle) targetTitle.position = Vector3.Lerp(TITLE_FINAL_POSITION, TITLE_START_POSITION, cf);
                else targetTitle.position = Vector3.Lerp(TITLE_START_POSITION, TITLE_FINAL_POSITION, cf);
            }
            
            cnt++;
            if (cnt > HALF_LENGTH + OFFSET_LENGTH) {
                change = false;
                // Hides the outgoing menu and resets its position so it is centred if it is
                // reactivated later.
                transform.root.gameObject.SetActiveRecursively(false);
                transform.root.position = Vector3.zero;
                if(targetTitle && removeTitle) targetTitle.gameObject.SetActiveRecursively(false);
                PostShiftAction();
                UnclickButton();

                // Cleared only after the hook and the button reset, so the flag covers the whole
                // shift.
                currentConfig.executingMenuAction = false;
            }
        } else
            base.Update();
    }
}

public enum MenuShiftMode { Left, Right }
