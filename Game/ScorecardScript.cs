using UnityEngine;

// The scorecard of a level or a world: its stars (data bits 1 completed, 2 under the qualification time, 4 no bullet wasted),
// its best time and the world record, in hundredths of a second.
public class ScorecardScript : MonoBehaviour {

	public GameObject normalStar, timerStar, oneShotStar;
	public TextMesh timeText, worldRecordText;

	public void loadForLevel(string level){
		// No world record is passed here, so the record text shows "-".
		loadForDataAndTime(GameManagerScript.getDataForLevel(level), GameManagerScript.getTimeForLevel(level), 0);
	}

	public void loadForDataAndTime(int data, int time, int worldRecord){
		normalStar.SetActive((data & 1) == 1);
		timerStar.SetActive((data & 2) == 2);
		oneShotStar.SetActive((data & 4) == 4);
		// The time is shown only when bit 1 (completed) is set.
		timeText.text = (data & 1) == 1 ? formatTime(time) : "-";
		worldRecordText.text = formatTime(worldRecord);
	}

	public void loadWorldRecord(){
		worldRecordText.text = formatTime(GameManagerScript.getLBWorldRecord());
	}

	static string formatTime(int time){
		// Times are in hundredths: 1234 gives "12.34s". Zero or a negative time gives "-".
		return time > 0 ? (time / 100f).ToString("0.00") + "s" : "-";
	}
}
