/*
 * Each Run frame calls Drive to feed taps and finger moves, steps the engine once, then calls
 * Report to compare score, diamonds, boost, saved level, level text and panels with last frame's
 * values and print each change. Drive sets afterBoost when it sees a boost while dragging, and
 * Report clears it on each score rise, so drag steering pauses from a boost until the next
 * landing.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public enum Steering { Auto, Drag, None }

/// <summary>
/// Does the engine's and the player's part once the scene is built: runs frames of 1/60 s, taps to start,
/// steers (autoplay, a finger dragged toward the next block, or nothing), presses Continue once on request,
/// and prints what happens.
/// </summary>
public class Player
{
    public const float Step = 1f / 60;
    static readonly Vector3 ScreenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

    readonly Steering steering;
    readonly float stopSteeringAt;
    readonly bool pressContinue;
    bool holding, continued, afterBoost;
    /// <summary>
    /// The first tap waits for one second of game time; each tap or Continue press then sets it 0.5
    /// s ahead.
    /// </summary>
    float nextTapAt = 1;

    int score, diamond, gameLevel;
    bool boost, continueShown, gameOverShown;
    string levelText;
    /// <summary>
    /// Objects seen active in the previous frame, so Appeared reports each activation once.
    /// </summary>
    readonly HashSet<Object> shown = new HashSet<Object>();
    public int landings, boosts;

    public Player(Steering steering, float stopSteeringAt = float.MaxValue, bool pressContinue = false)
    {
        this.steering = steering;
        this.stopSteeringAt = stopSteeringAt;
        this.pressContinue = pressContinue;
    }

    public bool GameOver { get { return UIController.ui.gameover.activeSelf; } }

    /// <summary>Runs frames until the given game time, or until the game over panel shows.</summary>
    public void Run(float seconds)
    {
        // Run(Step) from time 0 runs exactly one frame: 0 < Step/2 holds, then Step < Step/2
        // fails; the half-step margin stops float drift in Time.time from adding a frame. GameOver
        // counts only after time 0.
        while (Time.time < seconds - Step / 2 && !(Time.time > 0 && GameOver))
        {
            Drive();
            EngineLoop.RunFrame(Step);
            Report();
        }
    }

    void Drive()
    {
        // Nothing is pressed in the very first frame, the one Program runs alone.
        if (Time.time == 0)
            return;
        GameController c = GameController.c;
        bool steer = Time.time < stopSteeringAt;
        // The stop prints once: autoplay is turned off here, holding becomes false below, and
        // later taps no longer set it.
        if (!steer && (Configuration.instance.isAutoPlay || holding))
        {
            Print("steering stops");
            Configuration.instance.isAutoPlay = false;
        }
        if (pressContinue && !continued && UIController.ui.continueui.activeSelf)
        {
            continued = true;
            Print("Continue pressed");
            c.GameContinue(SONG_PLAY_COST.RewardVideo);
            nextTapAt = Time.time + 0.5f;
        }

        holding &= steer;
        if (!holding)
            Input.Release();
        // A tap is due while the music player is ready, the tap-to-start UI is up, control is
        // allowed, and no game runs or a level switch is under way.
        bool canStart = SuperpoweredSDK.instance.IsReady() && UIController.ui.gameui.activeSelf && c.isCanControl && (!c.game || c.isSwitchingLevel);
        if (canStart && Time.time >= nextTapAt)
        {
            Print("tap");
            Input.Release();
            Input.Press(ScreenCenter);
            // Only Drag keeps the finger down after the tap, so later frames can move it.
            holding = steering == Steering.Drag && steer;
            nextTapAt = Time.time + 0.5f;
        }
        else if (holding)
        {
            Block next = NextBlock();
            afterBoost |= c.isBoost;
            // The finger goes to the mouse x plus the block's offset from centerX times
            // Screen.width / FingerSpeed, at mid-screen height: on a 1080-wide screen with the
            // default FingerSpeed 30, a block 2 units right of centerX moves it 72 pixels right.
            if (c.game && !afterBoost && next != null)
                Input.Move(new Vector3(c.mousePos.x + (next.transform.position.x - c.centerX) * Screen.width / RemoteCfg.GetFloat(RemoteCfg.Key.FingerSpeed), ScreenCenter.y, 0));
        }
    }

    /// <summary>The lowest block above the one the ball last jumped from.</summary>
    static Block NextBlock()
    {
        Block next = null;
        // Blocks within one unit above the follow height are skipped; null when no active block
        // lies higher.
        float above = Ball.b.ph.cameraFollowPosition.y + 1;
        foreach (Block b in Spawner.s.blockList)
        {
            float y = b.transform.position.y;
            if (b.gameObject.activeSelf && y > above && (next == null || y < next.transform.position.y))
                next = b;
        }
        return next;
    }

    void Report()
    {
        GameController c = GameController.c;
        Block landed = null;
        TextMesh popup = null;
        foreach (Block b in Spawner.s.blockList)
        {
            if (Appeared(b.hitFlag))
                landed = b;
            if (Appeared(b.lineBreak.gameObject))
                Print("banner on block " + b.name + ": " + b.lineBreak.textmesh.text);
        }
        foreach (TextMesh t in Ball.b.scoreEffectList)
        {
            if (Appeared(t.gameObject))
                popup = t;
        }
        // Each rise counts as one landing, however many points it added.
        if (c.GetScore() > score)
        {
            landings++;
            afterBoost = false;
            Print("landing on block " + (landed == null ? "?" : landed.name + " (" + landed.currentStage + ")") + ": score " + c.GetScore()
                + (popup == null ? "" : ", popup \"" + popup.text.Replace("\n", " ") + "\"")
                + (c.isLevel ? ", progress bar " + UIController.ui.levelUI.progressBar.fillAmount.ToString("0.00", CultureInfo.InvariantCulture) : ""));
        }
        score = c.GetScore();
        if (c.diamond > diamond)
            Print("diamond +" + (c.diamond - diamond) + ": " + c.diamond + " this game, " + PlayerPrefs.GetInt("diamonds") + " saved");
        diamond = c.diamond;
        if (c.isBoost != boost)
        {
            boosts += c.isBoost ? 1 : 0;
            Print(c.isBoost ? "boost starts" : "boost ends");
        }
        boost = c.isBoost;
        // gameLevel is 0 only before the first Report, so the first reading is stored without a
        // print; a null levelText does the same below.
        if (gameLevel != 0 && CoreData.GetGameLevel() != gameLevel)
            Print("level " + gameLevel + " complete: GameLevel saved as " + CoreData.GetGameLevel());
        gameLevel = CoreData.GetGameLevel();
        string text = UIController.ui.levelUI.levelText.text;
        if (c.isLevel && text != levelText && levelText != null)
            Print("level " + text + " flies in");
        levelText = text;
        if (UIController.ui.continueui.activeSelf && !continueShown)
            Print("fall: the continue panel shows");
        continueShown = UIController.ui.continueui.activeSelf;
        if (GameOver && !gameOverShown)
            Print("fall: the game over panel shows");
        gameOverShown = GameOver;
    }

    /// <summary>True in the frame after the object became active.</summary>
    bool Appeared(GameObject go)
    {
        // Removal lets the object report again when it next turns on; && false keeps the result
        // false after removing.
        if (!go.activeInHierarchy)
            return shown.Remove(go) && false;
        return shown.Add(go);
    }

    public string Summary()
    {
        GameController c = GameController.c;
        string state = GameOver ? "game over" : UIController.ui.continueui.activeSelf ? "continue panel" : c.game ? "playing" : "not started";
        return string.Format(CultureInfo.InvariantCulture, "Summary: {0:0.0} s, {1}, score {2}, {3} landings, {4} diamonds this game ({5} saved), {6} boosts, GameLevel {7}",
            Time.time, state, c.GetScore(), landings, c.diamond, PlayerPrefs.GetInt("diamonds"), boosts, CoreData.GetGameLevel());
    }

    static void Print(string text)
    {
        Debug.Log(Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s  " + text);
    }
}
