using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ElbowsPowerup : PowerupBase {
  /// <summary>
  /// Raycasts only hit layer 8, which holds the cars.
  /// </summary>
  private const int CAR_LAYER_MASK = 1 << 8;
  
  private float elbowsRange = 1.5f;
  private float elbowsForce = 1.5e6f;
  private RaycastHit[] hits = new RaycastHit[4];
  private Vector3[] origins = new Vector3[4];
  private Vector3[] directions = new Vector3[4];
  private bool[] detection = new bool[4];
  private GameObject[] elbowsEffect = new GameObject[4];
  
  void Start () {
    base.Start();
    for (int i = 0; i < 4; i++) {
      elbowsEffect[i] = (GameObject)GameObject.Instantiate(ss.elbowsEffectPrefab);
      elbowsEffect[i].SetActiveRecursively(false);
    }
  }
    
  void Update () {
    if (cs.disengaged) return;
    Vector3 f = transform.forward.normalized;
    Vector3 r = transform.right.normalized;
    // Rays start 0.3 forward and 0.5 to each side of the car centre and go both ways along the up
    // axis, so the rays reach cars beside the car in its own frame.
    Vector3 frontLeft = transform.position + f * 0.3f + r * 0.5f;
    Vector3 frontRight = transform.position + f * 0.3f - r * 0.5f;
    origins[0] = frontLeft;
    origins[1] = frontRight;
    origins[2] = frontLeft;
    origins[3] = frontRight;
    directions[0] = transform.up;
    directions[1] = transform.up;
    directions[2] = -transform.up;
    directions[3] = -transform.up;
    for (int i = 0; i < 4; i++) {
      detection[i] =
        Physics.Raycast(origins[i], directions[i], out hits[i], elbowsRange, CAR_LAYER_MASK);
    }
    if (detection[0] || detection[1] || detection[2] || detection[3]) {
      IsActive();
      // The AI fires once it has stayed next to a car for exactly driverFireDelay frames in a row;
      // the counter resets when no car is detected.
      bool firePhysically = (!cs.isAI && ins.IsFiring()) || (cs.isAI && delayAcc == driverFireDelay);
      if (firePhysically) {
        int carsHit = 0;
        for (int i = 0; i < 4; i++) {
          if (hits[i].transform) {
            if (!cs.isAI) {
              ss.currentConfig.achievements.ElbowedCar(hits[i].transform);
              // Several rays can hit the same car, so only distinct transforms count toward the
              // two- and three-car achievements.
              bool hittingDifferent = true;
              for (int j = 0; j < i; j++) {
                if (hits[i].transform == hits[j].transform) {
                  hittingDifferent = false;  // i hit the same car again
                }
              }
              if (hittingDifferent) {
                carsHit++;
              }
            }
            Debug.Log("[" + transform.name + "] is ELBOWing [" + hits[i].transform.name + "]");
            hits[i].rigidbody.AddForceAtPosition((hits[i].point - origins[i]).normalized * elbowsForce, hits[i].point);
            (hits[i].transform.GetComponent(typeof(FastCollisions)) as FastCollisions).enabled = true;
            elbowsEffect[i].transform.position = hits[i].point;
            elbowsEffect[i].SetActiveRecursively(true);
            elbowsEffect[i].animation.Play("Hit");
            elbowsEffect[i].audio.Play();
          }
          // All four effect objects are destroyed after firing, because the power-up is spent.
          Destroy(elbowsEffect[i], 2.0f);
        }
        // Both checks run, so hitting three cars unlocks both achievements.
        if (!cs.isAI && carsHit >= 3) {
          ss.currentConfig.achievements.unlock(Achievement.three_elbows);
        }
        if (!cs.isAI && carsHit >= 2) {
          ss.currentConfig.achievements.unlock(Achievement.two_elbows);
        }
        Spent();
      }
      delayAcc++;
    }
    else {
      delayAcc = 0;
      IsInactive();
    }
  }
}

public class JetPowerup : PowerupBase {
  private static int JET_TIME = 5;
  private static float JET_SPEEDUP = 1.5f;
  private float originalPower;
  
  private const int SPECTRE_LENGTH = 8;
  private Transform[] spectres = new Transform[SPECTRE_LENGTH];
  private Vector3[] positions = new Vector3[SPECTRE_LENGTH];
  private Quaternion[] rotations = new Quaternion[SPECTRE_LENGTH];
  private int posCnt = 0;
  private bool jetting = false;
  private bool fuelout = false;
  private float defTrans = 0.5f;
  
  void Start () {
    base.Start();
    IsActive();
    for (int i = 0; i < SPECTRE_LENGTH; i++) {
      spectres[i] = SetupSpectre(cs.transform.position, cs.transform.rotation, cs.driver.car.brand, 0.0f);
    }
  }
  
  void StartJetting() {
    for (int i = 0; i < SPECTRE_LENGTH; i++) {
      spectres[i].position = transform.position;
      spectres[i].rotation = transform.rotation;
    }
    
    if (!cs.isAI) {
      runningAudio.Play();
    }
  }
  
  void FixedUpdate () {
    if (jetting) {
      // Fades every trail ghost except the one most recently placed, walking the ring buffer from
      // the oldest entry.
      for (int i = (posCnt + 1) % SPECTRE_LENGTH; i != posCnt; i = (i + 1) % SPECTRE_LENGTH) {
        Color c = spectres[i].renderer.material.color;
        c.a -= 0.08f;
        spectres[i].renderer.material.color = c;
      }
      
      // After fuel runs out the new ghost's alpha drops each step, so the trail stops being
      // refreshed once it reaches zero.
      if (fuelout) {
        defTrans -= 0.015f;
        Color c = spectres[posCnt].renderer.material.color;
        c.a -= 0.08f;
        spectres[posCnt].renderer.material.color = c;
      }
      
      if (defTrans > 0f) {
        spectres[posCnt].position = transform.position;
        spectres[posCnt].rotation = transform.rotation;
      
        spectres[posCnt].renderer.material.color = new Color(1f, 1f, 1f, defTrans);
      
        // Ring buffer index: the next step overwrites the oldest ghost.
        posCnt = (posCnt + 1) % SPECTRE_LENGTH;
      }
    }
  }
  
  void Update () {
    // Firing is accepted only once; an AI car fires the first frame it can.
    if (jetting) return;
    bool firePhysically = (!cs.isAI && ins.IsFiring()) || cs.isAI;
    if (firePhysically) {
      if (!cs.isAI) {
        ss.currentConfig.achievements.Jetted();
      }
      Jet();
    }
  }
  
  void OnDestroy() {
    for (int i = 0; i < SPECTRE_LENGTH; i++) {
      if (spectres[i] != null) {
        Destroy(spectres[i].gameObject);
      }
    }
  }
  
  private void Jet() {
    // Saved so FuelOut restores the exact power and not a divided value.
    originalPower = cs.driver.car.enginePower;
    
    cs.driver.car.enginePower *= JET_SPEEDUP;
    StartJetting();
    jetting = true;
    Invoke("FuelOut", JET_TIME);
  }
  
  public void FuelOut() {
    // A jet never fired has not changed the power.
    if (jetting) cs.driver.car.enginePower = originalPower;
    
    fuelout = true;
    if (!cs.isAI) {
      runningAudio.Stop();
    }
    
    // Waits one more second so the trail can fade before the power-up is removed.
    Invoke("Spent", 1);
  }
}

public enum PowerupType { None, Elbows, Switcher, Jet, TimeWarp }

/// <summary>
/// A powerup held by a car, added to it by PowerupPickup. The subclass fires it and calls Spent.
/// </summary>
public class PowerupBase : MonoBehaviour {
  protected StartScript ss;
  protected CarScript cs;
  protected InputScript ins;
  protected int delayAcc = 0;
  /// <summary>An AI fires after this many frames of chance: its turning reflexes.</summary>
  protected int driverFireDelay;
  /// <summary>The player's sound while the powerup runs.</summary>
  protected AudioSource runningAudio;
  
  protected void Start () {
    cs = GetComponent(typeof(CarScript)) as CarScript;
    ss = cs.start;
    ins = cs.ins;
    if (cs.isAI) {
      driverFireDelay = cs.driver.turningReflexes;
    }
    else {
      runningAudio = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
      runningAudio.loop = true;
    }
  }
  
  /// <summary>The player's fire button lights up: the powerup can be used now.</summary>
  protected void IsActive () {
    if (!cs.isAI) {
      cs.myHud.PowerupState(true);
    }
  }
  
  protected void IsInactive () {
    if (!cs.isAI) {
      cs.myHud.PowerupState(false);
    }
  }
  
  /// <summary>The powerup is used up: the car holds none, and this component goes.</summary>
  public void Spent () {
    cs.powerup = PowerupType.None;
    if (!cs.isAI) {
      cs.myHud.PowerupSpent();
      if (ss.currentConfig.gameMode == GameMode.Tournament) {
        ss.currentConfig.tournament.playerUsedPowerup = true;
      }
    }
    if (runningAudio) {
      Destroy(runningAudio);
    }
    Destroy(this);
  }
  
  /// <summary>
  /// A see-through copy of the car of that brand, made of the ghost car's prefab, mesh and
  /// material, without its minimap pointer.
  /// </summary>
  protected Transform SetupSpectre (Vector3 position, Quaternion rotation, CarBrand brand, float alpha) {
    GameObject spectre = (GameObject)Instantiate(ss.gs.ghostCarPrefab, position, rotation);
    spectre.name = "Spectre";
    spectre.renderer.material = ss.gs.ghostMaterials[(int)brand-1];
    (spectre.GetComponent(typeof(MeshFilter)) as MeshFilter).mesh = ss.gs.ghostMeshes[(int)brand-1];
    spectre.transform.localScale = Vector3.one;
    spectre.transform.FindChild("MinimapPointer").gameObject.SetActiveRecursively(false);
    spectre.renderer.material.color = new Color(1f, 1f, 1f, alpha);
    return spectre.transform;
  }
}

/// <summary>
/// Swaps places with the car just ahead: pose, motion and the waypoint progress that goes with the
/// place. Only a car between the same two crossings of the start line, and neither car on it, so
/// that the swap neither counts nor loses a lap there.
/// </summary>
public class SwitcherPowerup : PowerupBase {
  void Update () {
    // A finished AI car stays engaged while it slows down, but has no waypoint.
    if (cs.disengaged || !cs.activeWp) return;
    CarScript ahead = CarAhead();
    if (!ahead) {
      IsInactive();
      return;
    }
    IsActive();
    // An AI car switches as soon as there is a car to switch with.
    if (cs.isAI || ins.IsFiring()) {
      if (!cs.isAI) {
        ss.currentConfig.achievements.SwitchedCar(ahead.transform);
      }
      Debug.Log("[" + transform.name + "] is SWITCHING with [" + ahead.name + "]");
      SwitchWith(ahead);
      Spent();
    }
  }
  
  private CarScript CarAhead () {
    CarScript ahead = null;
    float aheadProgress = Mathf.Infinity;
    if (cs.onStart) return null;
    float myProgress = Progress(cs);
    for (int i = 0; i < ss.carsNo; i++) {
      CarScript other = ss.gs.otherCarScripts(i);
      if (other == cs || !other.activeWp || other.onStart
          || ss.lapRecord[i] != ss.lapRecord[cs.carNumber]
          || ss.cheatsRecord[i] != ss.cheatsRecord[cs.carNumber]) continue;
      float p = Progress(other);
      if (p > myProgress && p < aheadProgress) {
        ahead = other;
        aheadProgress = p;
      }
    }
    return ahead;
  }
  
  /// <summary>Waypoint passes so far plus the share of the way from the last to the next.</summary>
  private float Progress (CarScript car) {
    int passes = 0;
    foreach (WaypointScript wp in ss.gs.wpScripts) {
      passes += wp.checkpoint.lapCount[car.carNumber];
    }
    Vector3 prev = car.wps[(car.wpNo + car.wps.Length - 1) % car.wps.Length].transform.position;
    Vector3 next = car.activeWp.position;
    return passes + 1f - Mathf.Clamp01(Vector3.Distance(car.transform.position, next) / Vector3.Distance(prev, next));
  }
  
  private void SwitchWith (CarScript other) {
    Transform a = transform;
    Transform b = other.transform;
    Vector3 pos = a.position;
    Quaternion rot = a.rotation;
    Vector3 vel = a.rigidbody.velocity;
    a.position = b.position;
    a.rotation = b.rotation;
    a.rigidbody.velocity = b.rigidbody.velocity;
    b.position = pos;
    b.rotation = rot;
    b.rigidbody.velocity = vel;
    
    int wpNo = cs.wpNo;
    cs.wpNo = other.wpNo;
    other.wpNo = wpNo;
    Transform wp = cs.activeWp;
    cs.activeWp = other.activeWp;
    other.activeWp = wp;
    Vector3 target = cs.currentTarget;
    cs.currentTarget = other.currentTarget;
    other.currentTarget = target;
    foreach (WaypointScript w in ss.gs.wpScripts) {
      int[] laps = w.checkpoint.lapCount;
      int n = laps[cs.carNumber];
      laps[cs.carNumber] = laps[other.carNumber];
      laps[other.carNumber] = n;
    }
    
    Destroy(Instantiate(ss.switcherEffectPrefab, a.position, a.rotation), 2.0f);
    Destroy(Instantiate(ss.switcherEffectPrefab, b.position, b.rotation), 2.0f);
  }
}

/// <summary>
/// Warps time for a few seconds: every other car is held to half its top speed while this car
/// drives on as before.
/// </summary>
public class TimeWarpPowerup : PowerupBase {
  private const float TIMEWARP_TIME = 4f;
  private const float SLOWED_SPEED = 0.5f;
  
  void Start () {
    base.Start();
    IsActive();
  }
  
  void Update () {
    // Fired once; an AI car fires the first frame it can.
    if (cs.timewarpOn || cs.disengaged) return;
    if (cs.isAI || ins.IsFiring()) {
      cs.timewarpOn = true;
      if (!cs.isAI) {
        runningAudio.clip = ss.timewarpRunningClip;
        runningAudio.Play();
      }
      Invoke("WarpOut", TIMEWARP_TIME);
    }
  }
  
  void FixedUpdate () {
    if (!cs.timewarpOn) return;
    for (int i = 0; i < ss.carsNo; i++) {
      CarScript other = ss.gs.otherCarScripts(i);
      float slowed = other.driver.car.topSpeed * SLOWED_SPEED;
      Vector3 v = other.rigidbody.velocity;
      if (other != cs && v.magnitude > slowed) {
        other.rigidbody.velocity = v.normalized * slowed;
      }
    }
  }
  
  void WarpOut () {
    cs.timewarpOn = false;
    Spent();
  }
}
