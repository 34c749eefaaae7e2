/// <summary>
/// Drives music playback on this object's AudioSource, whose volume is the product of a fixed gain,
/// a fade level, the player's saved slider and a mute gain, clamped to 0..1. Start loads the slider
/// from title storage and applies the volume. Update then advances timed fades started by panVolume
/// and ramps the mute gain toward the goal that setPauseMute and setOverlayMute set. Every change
/// ends in __set, which is the only place the volume is written. attemptChangeTrack switches clips
/// by world.
/// </summary>
[System.Serializable]
public class GameMusicScript : UnityEngine.MonoBehaviour
{
	public  UnityEngine.AudioClip[]  musicFiles;
	
	/// <summary>
	/// Index of the clip now playing. It starts at -1 so the first attemptChangeTrack always counts
	/// as a change.
	/// </summary>
	private  int  number = -1;
		
	private  float  gain = 0.65f;
	
	private  float  musicslider = 1f;

	private  bool  pauseMute;
	
	private  bool  overlayMute;
	
	private  float  muteGain = 1f;
	
	private  float  muteGainGoal = 1f;
	
	private  float  level = 1f;
	
	private  float  volumeLevelTo;
	
	private  float  volumeLevelFrom;
	
	private  float  timer;
	
	private  float  panLength;
	
	public virtual float getSlider()
	{
		return musicslider;
	}
	
	public virtual void  Start()
	{
		UnityEngine.Debug.Log("start game music script...");
		number = -1;
		level = volumeLevelTo = volumeLevelFrom = 1f;
		// The callback only stores the slider and does not call __set. A loaded value reaches the
		// AudioSource at the next __set call.
		zaldeLix.Title.LoadData("musicslider", delegate(byte[]  data, zaldeLix.Title.TITLEDATA_RESULT_CODE  resultCode) {
			
			if(resultCode == zaldeLix.Title.TITLEDATA_RESULT_CODE.SUCCEED)
		{
				UnityEngine.Debug.Log("succes...");
				try {
					
					// The saved value is the 4-byte float written by setSlider. Data shorter than
					// 4 bytes throws here, and the catch falls back to 1.
					musicslider = System.BitConverter.ToSingle(data, 0);
					UnityEngine.Debug.Log("ms = " + this.musicslider);
				}
				catch (System.Exception) {
					UnityEngine.Debug.Log("error!");
					musicslider = 1f;
				}
			}
			else
		{
				UnityEngine.Debug.Log("set music slider to default");
				musicslider = 1f;
			}
		}
		);
		GetComponent<UnityEngine.AudioSource>().mute = false;
		__set();
	}
	
	public virtual void  __set()
	{
		// Example: gain 0.65, level 1, slider 0.5 and muteGain 1 give a volume of 0.325.
		GetComponent<UnityEngine.AudioSource>().volume = UnityEngine.Mathf.Clamp01(gain * level * musicslider * muteGain);
	}
	
	public virtual void  Update()
	{
		if(timer > 0)
		{
			timer -= UnityEngine.Time.deltaTime;
			// timer counts down from panLength, so t moves from 1 to 0 and level slides from
			// volumeLevelFrom to volumeLevelTo.
			level = UnityEngine.Mathf.Lerp(volumeLevelTo, volumeLevelFrom, timer / panLength);
			if(timer < 0)
			{
				level = volumeLevelTo;
			}
			__set();
		}
		if(muteGain != muteGainGoal)
		{
			// The ramp uses unscaled time at 1 per second, so a mute takes one real second and
			// still runs when the time scale is 0, as during a pause.
			muteGain = UnityEngine.Mathf.MoveTowards(muteGain, muteGainGoal, 1f * UnityEngine.Time.unscaledDeltaTime);
			__set();
		}
	}
	
	public virtual void  panVolume(float  l, float  t)
	{
		volumeLevelFrom = level;
		volumeLevelTo = UnityEngine.Mathf.Clamp01(l);
		panLength = t;
		// A zero or negative length would divide by zero in Update, so it becomes a one-second
		// fade.
		if(panLength <= 0)
			{
			panLength = 1f;
		}
		timer = panLength;
	}
	
	public virtual void  setVolume(float  l)
	{
		level = UnityEngine.Mathf.Clamp01(l);
		// A negative timer stops any running fade, so Update does not overwrite this level.
		timer = -1f;
		volumeLevelFrom = level;
		volumeLevelTo = level;
		__set();
	}
	
	public virtual void  setPauseMute(bool  mute)
	{
		if(mute != pauseMute)
		{
			pauseMute = mute;
			// Music is silenced while either flag is set and comes back only when both are clear.
			muteGainGoal = pauseMute || overlayMute ? 0f : 1f;
		}
	}
	
	public virtual void  setOverlayMute(bool  mute)
	{
		if(mute != overlayMute)
		{
			overlayMute = mute;
			muteGainGoal = pauseMute || overlayMute ? 0f : 1f;
		}
	}
	
	public virtual void  attemptChangeTrack(System.String  world)
	{
		int  newNumber = 0;
		if(world == "menu")
		{
			newNumber = 0;
		}
		else
		{
			// Track 0 belongs to the menu, so world index n plays clip n+1. For example, index 2
			// plays musicFiles[3].
			newNumber = GameManagerScript.getWorldIndexFromWorld(world) + 1;
		}
		// If the track is unchanged, it is not restarted. Out-of-range indices are ignored.
		if(number == newNumber || newNumber < 0 || newNumber >= this.musicFiles.Length)
		{
			return;
		}
		if(this.musicFiles[newNumber] != null)
		{
			number = newNumber;
			GetComponent<UnityEngine.AudioSource>().clip = this.musicFiles[number];
			GetComponent<UnityEngine.AudioSource>().Play();
		}
	}
	
	public virtual void  toggleMute()
	{
	}
	
	public virtual void  setSlider(float  amount)
	{
		musicslider = UnityEngine.Mathf.Clamp01(amount);
		__set();
		UnityEngine.Debug.Log("saving..." + musicslider);
		
		zaldeLix.Title.SaveData("musicslider", System.BitConverter.GetBytes(musicslider), delegate(zaldeLix.Title.TITLEDATA_RESULT_CODE  resultCode) {
			
		}
		);
	}
}
