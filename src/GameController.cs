/*
 * Central game loop and state holder, reached through the static c. Objects register through
 * addSubcriber and are notified in registration order via callEvent. Update broadcasts onGame or
 * offGame every frame. A run flows from GamePrepare, which drops the ball, to a tap in OffGame
 * that calls GameStart, to GameStop on death, which opens the continue or game-over screen.
 * GameContinue re-drops the ball, and CompleteLevel runs a fade-out, level bump and fade-in
 * sequence. The class also keeps the score and the play time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// onGame and offGame are called once per frame; the others fire at lifecycle transitions.
/// </summary>
public interface GameSubscriber
{
    void gamePrepare();
    void gameStart();
    void gameOver();
    void gameContinue();
    void onGame();
    void offGame();
}

public class GameController : MonoBehaviour
{
    public bool game;
    private int score;
    private int bonusScore;
    public int diamond;
    public int replayCount;
    public ParticleSystem streakPs;
    public ParticleSystem speedUpPlusEffect;

    /// <summary>
    /// Non-generic list; callEvent casts each entry to GameSubscriber while enumerating. Adding a
    /// subscriber during a broadcast makes the enumerator throw.
    /// </summary>
    public ArrayList gameSubcribers;

    private int baseScore = 1;
    /// <summary>
    /// Target x for the ball. It keeps its last value when neither a finger nor autoplay sets it.
    /// </summary>
    private float destination;
    public bool isBoost;

    /// <summary>
    /// Start of the currently timed span; playDuration holds the whole seconds already banked.
    /// </summary>
    System.DateTime playDateTime;
    [HideInInspector]
    public int playDuration;

    public Sprite arrowSpr;
    public Sprite arrowTri;

    public Image overlay;
    [HideInInspector]
    public bool isCanControl = true;
    public bool isSwitchingLevel = false;
    public bool isLevel = false;
    bool isTrackTutorial = false;

    public bool allowFS = true;
    /// <summary>
    /// Static, so the first forced interstitial is shown at most once per process, even across
    /// scene reloads.
    /// </summary>
    static bool isShowedFSFirst = false;

    /// <summary>
    /// Drag anchor: the pointer position and ball x when the current drag began.
    /// </summary>
    public Vector2 mousePos;
    public float centerX;

    public static GameController c = null;
    public delegate void EventCall(GameSubscriber s);

    /// <summary>
    /// Awake runs before any Start, so subscribers can register in their own Start.
    /// </summary>
    private void Awake()
    {
        gameSubcribers = new ArrayList();
        c = this;
        // A single pointer keeps the drag math unambiguous.
        Input.multiTouchEnabled = false;
    }

    public void callEvent(EventCall call)
    {
        foreach (GameSubscriber s in gameSubcribers)
        {
            call(s);
        }
    }

    public void addSubcriber(GameSubscriber s)
    {
        gameSubcribers.Add(s);
    }

    // Start is called before the first frame update
    void Start()
    {
        c = this;
        isLevel = CoreData.IsLevelMode(Spawner.s.song);
        // When audio is not ready, nothing is prepared and game stays false.
        if (SuperpoweredSDK.instance.IsReady())
            GamePrepare();
        else
            Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("CANT_LOAD_SONG"));
        AnalyticHelper.Song(SONG_STATUS.song_start, Spawner.s.song);

        if (Configuration.instance.isTutorial)
            AnalyticHelper.Tutorial("tutorial");

        ShowFSFirst();
    }

    public static void ShowFSFirst() {
        if (isShowedFSFirst == false && RemoteCfg.GetInt(RemoteCfg.Key.FS_Option) == 2) {
            isShowedFSFirst = true;
            AdsManager.instance.ShowInterstitialVideo(VIDEOREWARD.SKIPABLE_ENDGAME);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (game)
            OnGame();
        else
            OffGame();
    }

    public void GamePrepare()
    {

        AdsManager.instance.CleanOverlay();
        allowFS = true;
        // Counts every prepare in PlayerPrefs under "PlayCount".
        PlayerPrefs.SetInt("PlayCount", PlayerPrefs.GetInt("PlayCount", 0) + 1);
        ResetVariables();

        Ball.b.ph.boostRoad.SetActive(false);

        UIController.ui.gameui.SetActive(true);
        TopBar.instance.GamePrepare();
        Spawner.s.gamePrepare(true);


        if (UIController.ui.levelUI != null)
            UIController.ui.levelUI.gamePrepare();

        if (streakPs != null)
        {
            streakPs.Clear();
            streakPs.Stop();

            // A particle system named "Snow" keeps playing through the prepare phase; any other
            // one waits for GameStart.
            if (streakPs.name == "Snow")
            {
                streakPs.Play();
            }
        }
        FirstJump();

    }

    public void ResetVariables()
    {
        score = 0;
        baseScore = 1;
        bonusScore = 0;
        diamond = 0;
        isBoost = false;
    }


    public int GetScore()
    {
        return score;
    }

    public int GetBaseScore()
    {
        return baseScore;
    }

    public void IncreaseBaseScore()
    {
        baseScore++;
    }


    public void IncreaseBonusScore()
    {
        bonusScore++;
    }


    public void ResetBonusScore()
    {
        bonusScore = 0;
    }


    /// <summary>
    /// Returns the points added. In level mode it is level × (bonus + 1); otherwise baseScore is
    /// added as well. E.g. level 2, bonus 1 and base 3 give 4 in level mode and 7 otherwise.
    /// </summary>
    public int IncreaseScore()
    {
        if (isLevel)
        {
            score += CoreData.GetGameLevel() * (bonusScore + 1);
            return CoreData.GetGameLevel() * (bonusScore + 1);
        }
        else
        {
            score += CoreData.GetGameLevel() * (bonusScore + 1) + baseScore;
            return CoreData.GetGameLevel() * (bonusScore + 1) + baseScore;
        }


    }

    public void IncreaseScore(int inc)
    {
        score += inc;
    }

    public void GameStart()
    {


        if (Configuration.instance.isTutorial && isTrackTutorial == false)
        {
            AnalyticHelper.Tutorial("tutorial_start");
            isTrackTutorial = true;
        }

        AnalyticHelper.Song(SONG_STATUS.song_start, Spawner.s.song);
        // After a continue the timer resumes, so playDuration accumulates across continues; a
        // first start resets it to 0.
        if (replayCount > 0)
            ResumeTimeCount();
        else
            StartTimeCount();

        isSwitchingLevel = false;
        game = true;
        Ball.b.ph.Reset();
        callEvent((GameSubscriber s) => { s.gameStart(); });

        if (streakPs != null)
            streakPs.Play();

    }

    public void GameContinue(SONG_PLAY_COST cost)
    {

        // Paying with a reward video sets allowFS to false, which blocks the interstitial in
        // SwitchNewLevel.
        if (cost == SONG_PLAY_COST.RewardVideo)
            allowFS = false;

        if (UIController.ui == null || Ball.b == null)
            return;

        // GameStop compares this count against Reborn_MaxReborn.
        replayCount++;


        if (Ball.b.ph.boostRoad != null)
            Ball.b.ph.boostRoad.SetActive(false);


        UIController.ui.gameui.SetActive(true);
        // game normally stays false here, and the tap in OffGame restarts play through GameStart.
        if (!game)
        {
            callEvent((GameSubscriber s) => { s.gameContinue(); });
        }


        FirstJump();
    }


    /// <summary>
    /// Order matters: the ball is activated and reset before gravity and position are set, then
    /// dropped.
    /// </summary>
    public void FirstJump()
    {

        Ball.b.gameObject.SetActive(true);
        Ball.b.ph.Reset();
        Ball.b.ph.customUseGravity = true;
        Ball.b.ph.Reset_PositionScale();
        Ball.b.ph.Jump(JUMP_TYPE.DROP);

    }

    public void GameStop()
    {
        // The guard makes a second death in the same run do nothing.
        if (game == true)
        {
            if (BGManager.instance != null)
            {
                BGManager.instance.StopCrowdEffect();
            }
            // Progress is a truncated percent (0.427 → 42). Reporting the stage dequeues the front
            // block, or sends "Error" when the queue is empty.
            AnalyticHelper.Song(SONG_STATUS.song_fail, CoreData.instance.GetCurrentSong(), (int)(UIController.ui.levelUI.progressBar.fillAmount * 100), GetScore(), playDuration, diamond, (Spawner.s.blockQueue.Count > 0) ? Spawner.s.blockQueue.Dequeue().currentStage.ToString() : "Error");
            game = false;
            Ball.b.ph.allowForward = false;
            // E.g. with one reborn allowed and a block total of 10, a first death after 11 spawned
            // blocks offers a continue. Deaths after that, or earlier ones, go to game over.
            if (replayCount < RemoteCfg.GetInt(RemoteCfg.Key.Reborn_MaxReborn) && Spawner.s.spawnCount > RemoteCfg.GetInt(RemoteCfg.Key.Block_Total))
                UIController.ui.continueui.SetActive(true);
            else
                UIController.ui.gameover.SetActive(true);

            callEvent((GameSubscriber s) => { s.gameOver(); });
            PauseTimeCount();


        }



    }

    public void StartTimeCount()
    {
        playDateTime = System.DateTime.Now;
        playDuration = 0;
    }

    public void ResumeTimeCount()
    {
        playDateTime = System.DateTime.Now;
    }

    public void PauseTimeCount()
    {
        // Banks whole seconds and drops fractions. Resetting the start time afterwards keeps a
        // later pause from counting the same span twice.
        playDuration += (int)(System.DateTime.Now - playDateTime).TotalSeconds;

        AnalyticHelper.instance.IncreasePlayDuration((int)(System.DateTime.Now - playDateTime).TotalSeconds);
        playDateTime = System.DateTime.Now;
    }

    public void CompleteLevel()
    {
        for (int i = 0; i < Ball.b.scoreEffectList.Count; i++)
        {
            Ball.b.scoreEffectList[i].gameObject.SetActive(false);
        }

        //Hiệu ứng chuyển level
        StartCoroutine(SwitchNewLevel());
    }

    /// <summary>
    /// The overlay fades in over 0.8 s while the level is bumped and the timer paused. Next comes
    /// the ad step, after which control stays locked while any interstitial is shown. The level is
    /// then rebuilt with the ball flying in, the overlay fades out, and control returns.
    /// </summary>
    IEnumerator SwitchNewLevel()
    {
        float time = 0.8f ;
        overlay.gameObject.SetActive(true);
        overlay.canvasRenderer.SetAlpha(0);
        overlay.CrossFadeAlpha(1, time, false);

        if (Configuration.instance.isTutorial)
        {
            string song = CoreData.instance.GetCurrentSong().path;
            AnalyticHelper.Tutorial("tutorial_finish");
            Configuration.instance.isTutorial = false;
        }
        CoreData.IncreaseGameLevel();
        Ball.b.ph.UpdateTimeScale(false);
        PauseTimeCount();

        yield return new WaitForSeconds(time);

        if (speedUpPlusEffect != null)
        {
            speedUpPlusEffect.Stop();
            speedUpPlusEffect.gameObject.SetActive(false);
        }       

        if (c.allowFS == true)
        {
            // With FS_Option 1 the interstitial shows only on reaching level 2; otherwise one is
            // only requested.
            if (RemoteCfg.GetInt(RemoteCfg.Key.FS_Option) == 1 && CoreData.GetGameLevel() == 2)
                AdsManager.instance.ShowInterstitialVideo(VIDEOREWARD.SKIPABLE_ENDGAME);
            else
                AdsManager.instance.RequestInterstitialVideo();
        }

       
        isCanControl = false;

        while (AdsManager.instance.isInterstitialAdShow == true)
            yield return null;

        ResumeTimeCount();
        // Endless songs fall back to OffGame so the next tap runs GameStart. Level songs keep game
        // true and wait for the tap handled in GameInput.
        if (CoreData.IsLevelMode(Spawner.s.song) == false)
        {
            game = false;
            isLevel = false;
        }
        isSwitchingLevel = true;
        Ball.b.ph.CleanBoost();
        Spawner.s.gamePrepare(false);

        Ball.b.gameObject.SetActive(true);
        Ball.b.ph.Reset();
        Ball.b.ph.customUseGravity = true;
        Ball.b.ph.Reset_PositionScale();

        StartCoroutine(Ball.b.ph.FlyBottom());
        if (BGManager.instance != null)
        {
            BGManager.instance.StopCrowdEffect();
        }

        UIController.ui.gameui.SetActive(true);
        overlay.CrossFadeAlpha(0, time, false);

        yield return new WaitForSeconds(time);
        overlay.gameObject.SetActive(false);

        UIController.ui.levelUI.NewLevelEffect();

        SuperpoweredSDK.instance.PauseMusic();


        //Cho phép control nhân vật
        isCanControl = true;
        // Re-anchoring the drag to the current pointer and ball keeps the first move from jumping.
        mousePos = Input.mousePosition;
        centerX = Ball.b.transform.position.x;
    }

    void OnGame()
    {

        callEvent((GameSubscriber s) => { s.onGame(); });

        GameInput();
    }


    /// <summary>
    /// Outside play the drag anchor tracks the spawner axis. A tap starts the run only while the
    /// game UI is showing, and the ball spins 1 degree per frame while idle.
    /// </summary>
    void OffGame()
    {
        if (SuperpoweredSDK.instance.IsReady())
        {
            mousePos = Input.mousePosition;
            centerX = Spawner.s.axisX;

            callEvent((GameSubscriber s) => { s.offGame(); });

            if (Input.GetMouseButtonDown(0) && UIController.ui.gameui.activeSelf)
            {
                GameStart();
            }
        }
        Ball.b.ballBody.transform.Rotate(Vector3.right, Space.Self);
    }

    void GameInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            mousePos = Input.mousePosition;
            centerX = Ball.b.transform.position.x;
        }

        float deltaX = 0;

        // While an interstitial shows, the ball neither moves nor spins.
        if (AdsManager.instance.isInterstitialAdShow == true)
            return;

        // The first tap after a level switch ends the switch phase and starts the level UI.
        if (isCanControl == true && isSwitchingLevel == true && Input.GetMouseButtonDown(0))
        {
            UIController.ui.gameui.SetActive(false);
            if (isLevel)
                UIController.ui.levelUI.gameStart();
            // As at a game start, the block under the ball leaves the queue that autoplay aims at.
            if (Spawner.s.blockQueue.Count > 0)
                Spawner.s.blockQueue.Dequeue();
            isSwitchingLevel = false;
        }

        if ((isCanControl == true) && (isSwitchingLevel == false))
        {
            if (Input.GetMouseButton(0))
                destination = centerX + (Input.mousePosition.x - mousePos.x) * RemoteCfg.GetFloat(RemoteCfg.Key.FingerSpeed) / Screen.width;
            // Autoplay owns x while no finger is down, so the target follows the ball.
            else if (Configuration.instance.isAutoPlay)
                destination = Ball.b.transform.position.x;

            // The ball closes a fraction of the gap each frame: timeScale 1, bmp 100, a 2-unit gap
            // and sensitivity 4 give 0.5 units.
            deltaX = Ball.b.ph.timeScale * (Spawner.s.bmp / 100f) * (destination - Ball.b.transform.position.x) / RemoteCfg.GetFloat(RemoteCfg.Key.FingerSensitivity);
            Ball.b.transform.position += Vector3.right * deltaX;
        }


        // Boosting spins the ball at a fixed rate; otherwise it rolls in proportion to its
        // sideways move.
        if (isBoost == true)
            Ball.b.ballBody.transform.Rotate(Vector3.right, 10);
        else
            Ball.b.ballBody.transform.Rotate(Vector3.forward, -deltaX * 100);
    }
}
