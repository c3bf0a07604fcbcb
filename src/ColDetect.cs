/*
 * Plays impact sounds for a car and, for player cars, records hits on opponents and obstacles and
 * turns the car slightly along walls it scrapes. It reads the sibling CarScript found in Awake for
 * the AI flag and achievement settings, and looks up the layer numbers by name once for the whole
 * class.
 */
#region Using Declarations
using UnityEngine;
#endregion
public class ColDetect : MonoBehaviour {
    public AudioSource collCollAudio, collCarAudio;
    private CarScript cs;
    private static int carLayer = LayerMask.NameToLayer("Car");
    private static int collisionsLayer = LayerMask.NameToLayer("Collisions");
    private static int obstaclesLayer = LayerMask.NameToLayer("Obstacle");
    /// <summary>
    /// Keeps SmoothDampAngle's velocity between OnCollisionStay calls.
    /// </summary>
    private float angleVelocity = 0.0f;

    private void Awake() {
        cs = transform.GetComponent(typeof(CarScript)) as CarScript;
    }

	//Do we hit something
    private void OnCollisionEnter(Collision collision) {
        foreach (ContactPoint contact in collision.contacts) {            
			// Louder for harder hits: a relative speed of 7 gives 0.7, and 10 or more gives full
			// volume.
			float volume = Mathf.Clamp01(collision.relativeVelocity.magnitude * 0.1f);
            if (contact.otherCollider.gameObject.layer == collisionsLayer) {
                collCollAudio.volume = volume;
                collCollAudio.Play();
            }
            else if (!cs.isAI && contact.otherCollider.gameObject.layer == carLayer) {
				cs.start.currentConfig.achievements.hitOpponent = true;
                collCarAudio.volume = volume;
				collCarAudio.Play();
            }
            else if (!cs.isAI && contact.otherCollider.gameObject.layer == obstaclesLayer) {
				cs.start.currentConfig.achievements.hitObstacle = true;
                // Obstacle sounds come from the AudioSource on the hit collider's parent.
                contact.otherCollider.transform.parent.audio.volume = volume;
                contact.otherCollider.transform.parent.audio.Play();
            }
        }
    }

	//On collision ...
    private void OnCollisionStay(Collision collision) { //BUMP!
        if (!cs.isAI) {
			foreach (ContactPoint contact in collision.contacts) {
				if (contact.otherCollider.gameObject.layer == collisionsLayer) {
					Vector3 relativeContactPos = transform.InverseTransformPoint(contact.point);
					// Only contacts ahead of the car's centre along its driving axis are handled.
					if (relativeContactPos.x > 0) {

						//dot of sum of normals and collider, if surface normals are indicators of walls (they are)
						//dot will give 1(2) if we are hiting straight, and cca 0 if we are having tangent direction
						float dotSum = Vector3.Dot(contact.normal.normalized, transform.right.normalized);
						// Skips near head-on hits, where the normal lies within about 14 degrees
						// of the driving axis.
						if (Mathf.Abs(dotSum) < 0.97f) {
							// Turns the car up to 8 degrees away from the side of the contact,
							// eased over frames by SmoothDampAngle.
							float angle = Mathf.SmoothDampAngle(0, -8 * Mathf.Sign(relativeContactPos.y), ref angleVelocity, 0.2f);
							transform.Rotate(Vector3.forward, angle);
						}
					}
				}
			}
        }
    }
}
