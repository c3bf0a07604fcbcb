/*
 * Button whose action only quits the application.
 */
using UnityEngine;

public class OffAction : ClickableGenericAction {
    public OffAction() : base() {
    }
    
    public override void ExecuteAction () {
        Application.Quit();
    }
}
