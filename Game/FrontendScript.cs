/*
 * Animates the end-of-level and ready panels (scorecards, stars, controls and leaderboard) from a
 * static clock. showFinishFrontend, showReadyFrontend and showEmptyFrontend set the phase in
 * showing (1 finish, 0 ready, -1 ready being hidden) and start time at 0.05. Update then advances
 * time each frame and derives each panel's position, scale and tilt from it, while hideAll sets
 * time to -1 to stop the animation. isDone and skip read and move the same clock. Phase, clock and
 * star timings are static, so every instance shares them.
 */
using System;
using UnityEngine.SceneManagement;
/*
  FRONTEND SCRIPT
  Controls the text read off at the end of mouse levels, including timers, scorecard animation,
  and leaderboard position handling.
*/

[System.Serializable]
public class FrontendScript : UnityEngine.MonoBehaviour
{
  // DISPLAYS / RENDERERS
  public UnityEngine.GameObject timerStar;
  public UnityEngine.GameObject normalStar;
  public UnityEngine.GameObject oneShotStar;

  public UnityEngine.GameObject controls; // Next-level controls
  public UnityEngine.GameObject readyControls; // Controls shown while the level is ready

  public UnityEngine.GameObject scorecard;
  public UnityEngine.GameObject currentScorecard; // the scorecard pasted to the right for the current identity
  public ScorecardScript scorecardScript;

  // Current Play Timer
  public UnityEngine.TextMesh timerDisplayMesh;

  // Timer and More
  public UnityEngine.TextMesh timerTextMesh;
  public UnityEngine.TextMesh accuracyTextMesh;
  public UnityEngine.TextMesh loserTextMesh;
  public UnityEngine.TextMesh wrTextMesh;
  public UnityEngine.TextMesh qualificationTextMesh;

  // World Rankings
  public bool noSkip; // Do NOT Skip anyting!!
  public UnityEngine.GameObject leaderboard;
  public UnityEngine.TextMesh leaderboardText;
  public UnityEngine.TextMesh leaderboardName;
  public UnityEngine.TextMesh levelNumberText;

  // Controls Mesh
  public UnityEngine.TextMesh conttextTextMesh; // The controls text.

  public UnityEngine.GameObject nextMouse;

  public UnityEngine.ParticleEmitter explosion; // Stars explode!!

  // Private variables
  private float leaderboardLoadWait = 0;

  // Star Timing
  [System.NonSerialized]
  private static bool showNormalStar;
  [System.NonSerialized]
  private static bool showTimerStar;
  [System.NonSerialized]
  private static bool showOneShotStar;

  /// <summary>
  /// Animation clock in seconds; it runs only while positive, and a value of 0 or below means idle.
  /// </summary>
  [System.NonSerialized]
  private static float time = 0;
  /// <summary>
  /// Final play time in seconds that the finish timer text counts up to; 0 or below marks a failed
  /// level.
  /// </summary>
  [System.NonSerialized]
  private static float setTimeTo = 0;

  /// <summary>
  /// Moment the finish controls start growing, after every new star has appeared.
  /// </summary>
  [System.NonSerialized]
  private static float controlsTime;

  /// <summary>
  /// Cumulative moments at which each new star appears, each 1.5 s after the previous one.
  /// </summary>
  [System.NonSerialized]
  private static float normalStarTime;
  [System.NonSerialized]
  private static float timerStarTime;
  [System.NonSerialized]
  private static float oneShotStarTime;

  // Positions
  [System.NonSerialized]
  private static UnityEngine.Vector3 scorecardPosition;
  /// <summary>
  /// Rest positions captured in Start; Update offsets every slide from these.
  /// </summary>
  [System.NonSerialized]
  private static UnityEngine.Vector3 currentScorecardPosition;
  [System.NonSerialized]
  private static UnityEngine.Vector3 leaderboardPosition;

  // USED TO DISPLAY AND CONTROL THE PROGRESSION
  // 1 - Finish frontend: time is being animated in, stars and controls appear in turn
  // 0 - Ready frontend: the level is ready, waiting for the player to start
  // -1 - Ready frontend is being hidden

  // Initialization
  [System.NonSerialized]
  private static int showing = 1;

  /// <summary>
  /// Captures the rest positions before any animation moves the panels; hideAll then leaves the
  /// clock at -1, so nothing animates until a show method runs.
  /// </summary>
  public virtual void Start()
  {
    this.leaderboardName.text = "-";
    leaderboardPosition = this.leaderboard.transform.localPosition;
    currentScorecardPosition = this.currentScorecard.transform.localPosition;
    scorecardPosition = this.scorecard.transform.localPosition;
    this.timerDisplayMesh.gameObject.SetActive(UserProgressData.GetTimerDisplay());
    showing = 1;
    this.hideAll();
  }

  // Loads new world records and such
  public virtual void refreshLevelScorecard(string levelname)
  {
    this.leaderboardName.text = "-";
    // noSkip stops the "c" key from switching leaderboards until Update's load wait expires and
    // clears it.
    if (GameManagerScript.getLBWorldRecord() < 0) GameManagerScript.setLB(0);
    this.noSkip = true;
    this.scorecardScript.loadForLevel(levelname);
  }

  // Show the frontend for when we're finished with
  public virtual void showFinishFrontend(string levelname, int newData, int newTime)
  {
    // Update loads the world record and leaderboard text once this two-second wait drops below
    // zero.
    this.leaderboardLoadWait = 2;
    this.hideAll();
    
    // Activate necessary variables
    this.leaderboard.SetActive(GameManagerScript.IsSteamEnabled());
    
    this.levelNumberText.gameObject.SetActive(true);
    this.scorecard.SetActive(true);
    this.controls.SetActive(true);
    this.currentScorecard.SetActive(true);

    // Set qualification and accuracy text
    this.qualificationTextMesh.text = "Q" + LevelManagerScript.qualificationTimeStatic.ToString("0.00") + "s";
    // Accuracy is floored to a whole percent, so 0.876 becomes "A87%".
    this.accuracyTextMesh.text = "A" + UnityEngine.Mathf.Floor(LevelManagerScript.getAccuracy() * 100f).ToString() + "%";

    // Reset star end timings
    this.timerStar.SetActive(false);
    this.normalStar.SetActive(false);
    this.oneShotStar.SetActive(false);

    showNormalStar = showTimerStar = showOneShotStar = false;

    this.controls.transform.localScale = new UnityEngine.Vector3(0, 0, 0);

    // Check if the data was new.
    if ((newData & 1) == 1) showNormalStar = true;
    // newData is a bit set: 1 marks a new normal star, 2 a timer star and 4 a one-shot star.
    if ((newData & 2) == 2) showTimerStar = true;
    if ((newData & 4) == 4) showOneShotStar = true;
    normalStarTime = timerStarTime = oneShotStarTime = 0;
    // Times add up only for the stars that will show. With the normal and one-shot stars new, this
    // gives 1.5, 1.5, 3.0 and controls at 4.5; with no new stars, controls start at 1.5.
    normalStarTime = !showNormalStar ? 0 : 1.5f;
    timerStarTime = normalStarTime + (!showTimerStar ? 0 : 1.5f);
    oneShotStarTime = timerStarTime + (!showOneShotStar ? 0 : 1.5f);
    controlsTime = oneShotStarTime + 1.5f;

    // Check if the new time was 0 (i.e. player failed the level), and set up some new variables.
    setTimeTo = newTime / 100f;
    this.wrTextMesh.gameObject.SetActive(false);
    // newTime is in hundredths of a second (1234 becomes 12.34 s). Zero or less means failure, so
    // the missed-enemy count is shown instead, singular when it is 1 or less.
    if (newTime <= 0)
    {
      this.timerTextMesh.text = string.Empty;
      int enemyDiff = LevelManagerScript.numEnemies - LevelManagerScript.enemiesDefeated;
      if (enemyDiff > 1) this.loserTextMesh.text = "Missed " + enemyDiff + "\n Baddies!";
      else this.loserTextMesh.text = "Missed " + enemyDiff + "\n Baddie!";
      this.conttextTextMesh.text = "Try\nAgain";
    }
    else
    {
      this.loserTextMesh.text = string.Empty;
      this.conttextTextMesh.text = "Next";
      int worldrecord = GameManagerScript.getLBWorldRecord();
      // The record text shows only when a record exists (above -1) and the new time ties or beats
      // it.
      if (worldrecord > -1 && newTime <= worldrecord)
        this.wrTextMesh.gameObject.SetActive(true);
    }

    // Mark as showing and initialize time.
    showing = 1;
    // A positive start value makes Update begin advancing and animating the finish phase.
    time = .05f;
  }

  // Show the frontend for when we're ready
  public virtual void showReadyFrontend()
  {
    this.hideAll();

    // Unhide stuff
     this.leaderboard.SetActive(GameManagerScript.IsSteamEnabled());
    this.leaderboardLoadWait = 2;
    this.levelNumberText.gameObject.SetActive(true);
    this.scorecard.SetActive(true);
    this.readyControls.SetActive(true);

    // Mark as not showing but actually hidden, and initialize time.
    showing = 0;
    // Phase 0 means the ready panels grow in, with the ready controls waiting until 0.7 s.
    time = .05f;
  }

  public virtual void showEmptyFrontend()
  {
    // From the ready phase this starts the hide animation (phase -1); from any other phase
    // everything is hidden at once.
    if (showing == 0)
    {
      this.levelNumberText.gameObject.SetActive(true);
      this.scorecard.SetActive(true);
      this.readyControls.SetActive(true);
      showing = -1;
      time = .05f;
    } else
    {
      this.hideAll();
    }
  }

  // Hide all the objects.
  public virtual void hideAll()
  {
    this.leaderboardText.text = "Loading Leaderboard...";
    this.leaderboard.SetActive(false);

    // A negative clock makes Update return right after the play timer display.
    time = -1;
    this.levelNumberText.gameObject.SetActive(false);

    // Reset variables
    this.normalStar.SetActive(false);
    this.timerStar.SetActive(false);
    this.oneShotStar.SetActive(false);
    this.scorecard.SetActive(false);
    this.currentScorecard.SetActive(false);
    this.controls.SetActive(false);
    this.readyControls.SetActive(false);
  }

  public virtual bool isDone()
  {
    // The finish phase is done once controlsTime is reached, the ready phase after 0.7 s, and the
    // hiding phase always. An idle clock counts as done.
    return showing == 1 ?
      (time <= 0 || time >= controlsTime) :
      (showing == 0 ? (time <= 0 || time >= .7f) : true);
  }

  public virtual void skip()
  {
    if (showing == 1) // FinishFrontend
    {
      // Jumping past controlsTime stops the count-up, so the final time is written directly. Every
      // pending star then appears on the next Update, since all star times lie below controlsTime.
      if (setTimeTo > 0) // Case 1
      {
        time = controlsTime + .1f;
        this.timerTextMesh.text = setTimeTo.ToString("0.00") + "s";
      }
      else if (!(time >= controlsTime)) // Case 2
        time = controlsTime + .1f;
    }
    else if (showing == 0) // ReadyFrontend
    {
      // Jumps to the moment the ready controls begin to grow.
      time = .7f;
    }
  }

  // Update is called once per frame
  public virtual void Update()
  {
    // Play timer display
    this.timerDisplayMesh.gameObject.SetActive(UserProgressData.GetTimerDisplay());
    // Elapsed play time is measured from the level's start time kept by LevelManagerScript.
    if (LevelManagerScript.gameState == GameState.gsPlaying) this.timerDisplayMesh.text = (UnityEngine.Time.timeSinceLevelLoad - LevelManagerScript.currentTime).ToString("0.00");
    else if (LevelManagerScript.gameState == GameState.gsReady) this.timerDisplayMesh.text = "-/-";
    else this.timerDisplayMesh.text = string.Empty;

    if (!(time <= 0)) time += UnityEngine.Time.deltaTime;
    else return;

    if (showing == -1)
    {
      // Over 0.25 s the ready controls shrink from about 1.02 to 0.02 and the scorecard drops 5
      // units; after 0.25 s, hideAll ends the phase.
      this.readyControls.transform.localScale = UnityEngine.Vector3.one * 4f * (0.255f - UnityEngine.Mathf.Clamp(time, 0.0f, 0.25f));
      this.scorecard.transform.localPosition = scorecardPosition - 5f * UnityEngine.Vector3.up * UnityEngine.Mathf.Clamp(time, 0.0f, 0.25f);
      // The scorecard tilts 45 degrees per unit it sits below rest.
      var drewy = (scorecardPosition.y - this.scorecard.transform.localPosition.y) * 45;
      var rot = this.scorecard.transform.localEulerAngles;
      rot.z = drewy;
      this.scorecard.transform.localEulerAngles = rot;

      // Done?
      if (!(time <= .25f)) this.hideAll();
    }
    else if (showing == 0)
    {
      // The ready controls grow from 0 at 0.7 s to 1 at 1.2 s, while the scorecard rises from 0.8
      // units below rest over 0.4 s.
      this.readyControls.transform.localScale = UnityEngine.Vector3.one * 2f * (UnityEngine.Mathf.Clamp(time, 0.7f, 1.2f) - 0.7f);
      this.scorecard.transform.localPosition = scorecardPosition - 2f * UnityEngine.Vector3.up * (0.4f - UnityEngine.Mathf.Clamp(time, 0.0f, 0.4f));
      var drewy = (scorecardPosition.y - this.scorecard.transform.localPosition.y) * 45;
      var rot = this.scorecard.transform.localEulerAngles;
      rot.z = drewy;
      this.scorecard.transform.localEulerAngles = rot;

      // Leaderboard wait
      this.leaderboardLoadWait -= UnityEngine.Time.deltaTime;
      if (!(this.leaderboardLoadWait >= 0)) this.scorecardScript.loadWorldRecord();
    }
    else if (showing == 1)
    {
      // Count up the time
      if (!(setTimeTo <= 0 || time >= controlsTime))
      {
        // Linear count-up plus 0.1, capped at the final time. With 12.34 s, controlsTime 4.5 and
        // time 2.25, it shows 6.27s.
        var set = UnityEngine.Mathf.Clamp(0.1f + (setTimeTo * (time / controlsTime)), 0, setTimeTo);
        this.timerTextMesh.text = set.ToString("F2") + "s";
      }

      // Slide in the current scorecard
      this.currentScorecard.transform.localPosition = currentScorecardPosition + 2f * UnityEngine.Vector3.right * UnityEngine.Mathf.Clamp(0.5f - time, 0, 0.5f);

      // Slide in the scorecard
      this.scorecard.transform.localPosition = scorecardPosition - 3f * UnityEngine.Vector3.up * (1 - UnityEngine.Mathf.Clamp(time, 0.25f, 1.0f));
      // The current scorecard slides in from 1 unit right to rest by 0.5 s, and the scorecard
      // rises from 2.25 units below (until 0.25 s) to rest at 1.0 s before being tilted.
      var drewy = (scorecardPosition.y - this.scorecard.transform.localPosition.y) * 45;
      var rot = this.scorecard.transform.localEulerAngles;
      rot.z = drewy;
      this.scorecard.transform.localEulerAngles = rot;

      // Show the stars
      if (showNormalStar && !(time <= normalStarTime))
      {
        // Each flag is cleared on first display, so a star appears, explodes and chimes once; only
        // the normal star also pans the music volume.
        showNormalStar = false;
        this.normalStar.SetActive(true);
        this.explosion.Emit();
        GameManagerScript.playMagicChimeSound();
        GameManagerScript.gameMusic.panVolume(1.0f, 4.0f);
      }
      if (showTimerStar && !(time <= timerStarTime))
      {
        showTimerStar = false;
        this.timerStar.SetActive(true);
        this.explosion.Emit();
        GameManagerScript.playMagicChimeSound();
      }
      if (showOneShotStar && !(time <= oneShotStarTime))
      {
        showOneShotStar = false;
        this.oneShotStar.SetActive(true);
        this.explosion.Emit();
        GameManagerScript.playMagicChimeSound();
      }

      // Fade Controls
      this.controls.transform.localScale = new UnityEngine.Vector3(1, 1, 1) * 2 * (UnityEngine.Mathf.Clamp(time, controlsTime, 0.5f + controlsTime) - controlsTime);

    }

    // Position Leaderboard
    if (showing == 0) this.leaderboard.transform.localPosition = leaderboardPosition - UnityEngine.Vector3.right * 0.15f + UnityEngine.Vector3.forward * 0.01f + 2f * UnityEngine.Vector3.up * (0.6f - UnityEngine.Mathf.Clamp(time, 0.1f, 0.6f));
    else this.leaderboard.transform.localPosition = leaderboardPosition + 5f * UnityEngine.Vector3.up * (1 - UnityEngine.Mathf.Clamp(time, 0.45f, 1.0f));
    {
      // The leaderboard's yaw is 45 at rest and drops by 45 per unit below rest. In the finish
      // phase before 0.45 s it sits 2.75 below, giving -78.75.
      var drewy = 45 - (leaderboardPosition.y - this.leaderboard.transform.localPosition.y) * 45;
      var rot = this.leaderboard.transform.localEulerAngles;
      rot.y = drewy;
      this.leaderboard.transform.localEulerAngles = rot;
    }

    // Leaderboard Button
    this.leaderboardLoadWait -= UnityEngine.Time.deltaTime;
    // The "c" key cycles to the next leaderboard only after noSkip is cleared, and restarts the
    // two-second load wait.
    if (UnityEngine.Input.GetKeyUp("c") && !this.noSkip) // Switch to the next leaderboard
    {
      this.leaderboardLoadWait = 2;
      this.leaderboardText.text = "Loading Leaderboard...";
      GameManagerScript.nextLB();
      this.leaderboardName.text = GameManagerScript.getLBName();
    }
    if (!(this.leaderboardLoadWait >= 0))
    {
      // When the wait runs out, noSkip is cleared and the record and leaderboard text are pulled
      // from GameManagerScript, with "Oh no." shown if the text is empty.
      this.noSkip = false;
      this.leaderboardLoadWait = -1;
      this.scorecardScript.loadWorldRecord();
      this.leaderboardText.text = GameManagerScript.getLBText();
      if(this.leaderboardText.text == string.Empty) this.leaderboardText.text = "Oh no.";
      this.leaderboardName.text = GameManagerScript.getLBName();
    }
  }
}
