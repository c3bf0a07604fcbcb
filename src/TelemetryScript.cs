/*
 * Declares only private fields: a car, a speed value and a GUI text.
 */
using UnityEngine;

public class TelemetryScript : MonoBehaviour
{
    private CarScript cs;
    private float speedRecord;
    private GUIText telemetry;
}
