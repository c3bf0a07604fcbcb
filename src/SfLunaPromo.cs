/*
 * Shows a yes/no promo whose buttons are game objects hit by a raycast from this object's camera.
 * On shows or hides it by toggling every child renderer and collider and the camera. A click
 * counts only when the press and the release land on the same button. Yes starts the purchase of
 * _purchaseID through Sparrow, no reports the promo as not purchased, and both hide the promo.
 * Start hides it at first.
 */
using UnityEngine;

public class SfLunaPromo : MonoBehaviour
{
    public string _promoID;
    public string _purchaseID;
    public GameObject _yes;
    public GameObject _no;
    
    public Material _yesUpMaterial = null;
    public Material _yesDownMaterial = null;
    public Material _noUpMaterial = null;
    public Material _noDownMaterial = null;

    private enum enSTATES { UP, YES_DOWN, NO_DOWN }
    private bool _on;
    
    private enSTATES _state = enSTATES.UP;

    public void On (bool on)
    {
        // Passing true includes inactive children, so renderers and colliders under disabled
        // objects are switched too.
        Renderer[] renderers = this.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer rend in renderers)
        {
            rend.enabled = on;
        }

        Collider[] colliders = this.GetComponentsInChildren<Collider>(true);
        foreach (Collider col in colliders)
        {
            col.enabled = on;
        }
        _on = on;
        // Without the camera, the raycasts in Update would have nothing to cast from, so hiding
        // also stops input handling.
        camera.enabled = on;

        if (on)
        {
            // Resetting to UP when shown keeps a press left over from the last showing from
            // counting.
            _state = enSTATES.UP;
            if (_yesUpMaterial != null)
            {
                _yes.renderer.material = _yesUpMaterial;
            }
            if (_noUpMaterial != null)
            {
                _no.renderer.material = _noUpMaterial;
            }

        }

    }

    void Start ()
    {
        On (false);

    }
    
    void Update ()
    {

        // Input is ignored while hidden or while either button is unassigned.
        if (_on && _yes != null && _no != null)
        {
            if (Input.GetMouseButtonUp (0))
            {
                Ray ray = camera.ScreenPointToRay (Input.mousePosition);
                RaycastHit hit = new RaycastHit();
                if (Physics.Raycast (ray, out hit))
                {
                    // For example, pressing yes sets YES_DOWN; if the release then lands on no,
                    // neither branch matches, nothing is bought, and the state is reset below.
                    if (hit.transform.gameObject == _yes && _state == enSTATES.YES_DOWN)
                    {
                        Sparrow sf = Sparrow.GetInstance();
                        if (sf != null)
                        {
                            sf.InitiatePurchase(_purchaseID, true);
                        }
                        On(false);
                    }else if (hit.transform.gameObject == _no && _state == enSTATES.NO_DOWN)
                    {
                        Sparrow sf = Sparrow.GetInstance();
                        if (sf != null)
                        {
                            sf.PromoNotPurchased(true);
                        }
                        On(false);
                    }
                    
                }
                // This runs after every release, hit or miss, so a press never carries over to a
                // later click.
                _state = enSTATES.UP;
                if (_yesUpMaterial != null)
                {
                    _yes.renderer.material = _yesUpMaterial;
                }
                if (_noUpMaterial != null)
                {
                    _no.renderer.material = _noUpMaterial;
                }

            }else if (Input.GetMouseButtonDown (0))
            {
                // A press that hits neither button leaves the state as it was.
                Ray ray = camera.ScreenPointToRay (Input.mousePosition);
                RaycastHit hit = new RaycastHit();
                if (Physics.Raycast (ray, out hit))
                {
                    if (hit.transform.gameObject == _yes)
                    {
                        _state = enSTATES.YES_DOWN;
                        if (_yesDownMaterial != null)
                        {
                            _yes.renderer.material = _yesDownMaterial;
                        }
                            
                    }else if (hit.transform.gameObject == _no)
                    {
                        _state = enSTATES.NO_DOWN;
                        if (_noDownMaterial != null)
                        {
                            _no.renderer.material = _noDownMaterial;
                        }
                    }

                }
            }
        }
    }
}
