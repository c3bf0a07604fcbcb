#region Using Declarations

using UnityEngine;
#endregion
//Checkpoints are waypoints that keep track schore of who passed it and when
public class Checkpoint {
    /// <summary>
    /// Both arrays are indexed by carNumber, so carNumber must be below the car count given here.
    /// </summary>
    public int[] lapCount;          //Laps done
    public float[] passTime;        //Time
    private MainHud leadingPlayerHud;   //Class to record of the leader time 
    private int leadingPlayerNo = -1;   //Leader no, should come first

    public Checkpoint(int carsNo, MainHud mhud) {
        lapCount = new int[carsNo]; 
		passTime = new float[carsNo];
        for (int i = 0; i < carsNo; i++) {
			lapCount[i] = 0; 
			passTime[i] = 0;
		}
    }

	//Check on who crossed it when and how many laps are done
    public int RecordPass(Transform car, CarScript cs) {
        int carNumber = cs.carNumber;
        passTime[carNumber] = Time.time;
        lapCount[carNumber]++;

        int pos = 0;
        // pos counts cars with at least this many passes, this car included. Ties count as ahead,
        // so pos is 1 only when this car alone is at or past its count.
        for (int i = 0; i < lapCount.Length; i++)
            if (lapCount[i] >= lapCount[carNumber]) pos++;

        //achievements check
        if (!cs.isAI) {
            // The player gets lap_an_opponent when any car is two or more passes behind.
            if (lapCount[carNumber] > 1) {
                for (int i = 0; i < lapCount.Length; i++)
                    if (lapCount[i] < lapCount[carNumber] - 1)
                        cs.start.currentConfig.achievements.unlock(Achievement.lap_an_opponent);
            }
            
			//When leading, remember this player so the gap can be shown once the next car passes
            if (pos == 1) {
                leadingPlayerNo = carNumber;
                leadingPlayerHud = cs.myHud;
            }
            else { //calculate times and show "leading" and lag also on hud
                float diff = GetTimeDiff(carNumber);

                cs.myHud.UpdateDelta(diff, (diff == float.NegativeInfinity) ? -1 : 0);
            }
        }

		//When the recorded leader passes, show it on his hud and reset counter
        if (leadingPlayerNo >= 0 && leadingPlayerNo != carNumber) {
            // The second value is 1 when the leader is a full pass or more ahead, otherwise 0.
            leadingPlayerHud.UpdateDelta(passTime[leadingPlayerNo] - passTime[carNumber], (lapCount[leadingPlayerNo] - lapCount[carNumber] > 0) ? 1 : 0);
            leadingPlayerNo = -1;
        }

        return pos;
    }

	//Calculate time
    private float GetTimeDiff(int carNo) {
        float minTime = float.PositiveInfinity;
        for (int i = 0; i < lapCount.Length; i++) {
            if (i == carNo) continue;
            if (lapCount[carNo] != lapCount[i]) continue;
            if (passTime[i] < minTime) minTime = passTime[i];
        }
        return passTime[carNo] - minTime;
    }
}
