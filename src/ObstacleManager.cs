/*
 * Places a given number of obstacles on a track's waypoints when constructed. The constructor
 * builds, for each obstacle type, the list of inner waypoints that type may use. It then picks a
 * random type per obstacle and passes that list to SpawnObstacle. One usedWps array is shared by
 * every spawn, so no two obstacles land on the same or neighbouring waypoints.
 */
using UnityEngine;

public class ObstacleManager {
  
  private GameObject[] wps;
  
  public ObstacleManager(GameObject[] waypoints,
                         WaypointScript[] wpScripts,
                         GameObject[] obstaclePrefabs,
                         int numberOfObstacles) {
    
    int[][] allowedWpIndices = new int[obstaclePrefabs.Length][];
    wps = waypoints;
    bool[] usedWps = new bool[wps.Length];
    
    for (int i = 1; i < wps.Length - 1; i++) {
      usedWps[i] = false;
    }
    
    // Load a list of allowed waypoint indices for each obstacle type
    for (int j = 0; j < obstaclePrefabs.Length; j++) {
      int allowedCount = 0, k = 0;
      // The first and last waypoints are skipped. A waypoint allows type j when its
      // disallowObstacles array is too short to hold index j or holds false there, so {true} bars
      // type 0 but allows type 1. The first pass counts the allowed waypoints and the second fills
      // the array.
      for (int i = 1; i < wps.Length - 1; i++) {
        if (wpScripts[i].disallowObstacles.Length <= j || !wpScripts[i].disallowObstacles[j]) {
          allowedCount++;
        }
      }
      allowedWpIndices[j] = new int[allowedCount];
      for (int i = 1; i < wps.Length - 1; i++) {
        if (wpScripts[i].disallowObstacles.Length <= j || !wpScripts[i].disallowObstacles[j]) {
          allowedWpIndices[j][k++] = i;
        }
      }
    }
      
    // Spawn the obstacles
    if (obstaclePrefabs != null && obstaclePrefabs.Length > 0) {
      for (int i = 0; i < numberOfObstacles; i++) {
        int randomPrefab = Random.Range(0, obstaclePrefabs.Length);
        SpawnObstacle(obstaclePrefabs[randomPrefab], allowedWpIndices[randomPrefab], usedWps);
      }
    }
  }
  
  public void SpawnObstacle(GameObject obstaclePrefab, int[] allowedWpIndices, bool[] usedWps) {
    
    int posIndex = -1;
    
    do {
      // Allowed indices run from 1 to Length-2, so posIndex-1 and posIndex+1 stay inside usedWps.
      posIndex = allowedWpIndices[Random.Range(0, allowedWpIndices.Length)];
    } while (usedWps[posIndex] || usedWps[posIndex - 1] || usedWps[posIndex + 1]);
    
    GameObject wp = wps[posIndex];
    
    // The new obstacle position will be laterally randomized, somewhere on the road
    Vector3 posVector = wp.transform.position;
    // Sign returns +1 for zero, so the obstacle is always moved 3 units to one side of the
    // waypoint, never left on it.
    posVector += wp.transform.right * Mathf.Sign(Random.value - 0.5f) * 3.0f;

    usedWps[posIndex] = true;
    
    Object.Instantiate(obstaclePrefab, posVector, wp.transform.rotation);
  }

}
