/*
 * Moves the player ball in a rhythm game along three paths: forward travel on Z, a custom gravity
 * arc on Y, and a timed vertical boost. Jump sets the arc's gravity and launch speed so that each
 * landing falls on the music's beat timeline, which is tracked by trustTime and beginTime. Update
 * integrates those values every frame with a capped time step. SetBoost starts a boost that ends
 * through CancelBoost and the ReduceSpeed coroutine. Those two re-lay the Spawner's blocks and
 * hand control back to gravity, while a set of coroutines animates the camera and glow effects.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class Physics2 : MonoBehaviour
{
    public const float BOOST_SMOOTH_TIME = 0.5f;
    public const float BOOST_SPEED = 120f;
    public const float BOOST_TIME = 5f;
    public const float BOOST_ROAD_SPAN = 15f;
    public const float BOOST_START_SPEED = 70f;

    /// <summary>
    /// Boost length in seconds, rounded down by SetBoost to a whole number of jump periods.
    /// </summary>
    private float boostTime;
    private float boostSpeed = 0f;
    private float boostStartTime;

    private Vector3 playerPosition;
    [HideInInspector] public float vspeed;

    /// <summary>
    /// Total scheduled time of all jumps and boosts since beginTime; Jump compares it with real
    /// elapsed time to keep landings on the beat.
    /// </summary>
    [HideInInspector] public float trustTime = 0;
    private float beginTime;
    /// <summary>
    /// Counts how many times a new song was started while play was already moving forward.
    /// </summary>
    [HideInInspector] public int endlessMode = 0;
    [HideInInspector] public float forwardSpeed;
    /// <summary>
    /// Time scale in effect when the current song or session began.
    /// </summary>
    [HideInInspector] public float timeScale = 1;
    [HideInInspector] public float timeScaleRoot = 1;

    [HideInInspector] public bool allowForward = false;
    public GameObject boostRoad;
    public bool boosting;
    public List<Diamond> boostRoadDiamonds = new List<Diamond>();

    /// <summary>
    /// Launch speed of the last jump; Update divides by it for the squash effect, so it stays zero
    /// until the first Jump.
    /// </summary>
    private float maxVelocity;
    private Vector3 scaleOriginal;
    private Quaternion ballRotation;
    private Transform destinationObj = null;
    private float autoCurrentX;
    private float autoTime;
    private float autoCurTime;

    public bool customUseGravity;
    public float customVelocity;
    public float customGravity;

    public Vector3 cameraFollowPosition = Vector3.zero;
    public TrailRenderer trail;
    public AnimationCurve flyCurve;

    private Vector3 originalPos;
    /// <summary>
    /// Speed multipliers used by GetTimeScale, one per BoosterInterval of spawned blocks.
    /// </summary>
    float[] percentIncrease = new float[10]{ 1f, 1.1f, 1.2f, 1.3f, 1.5f, 1.7f, 1.9f, 2.1f, 2.3f, 2.5f
};
    /// <summary>
    /// Caches the starting scale and rotation that Reset_PositionScale restores, and collects the
    /// boost road's diamonds in child order so SetBoost can space them upward.
    /// </summary>
    private void Awake()
    {
        scaleOriginal = transform.localScale;
        ballRotation = this.transform.rotation;

        for (int i = 0; i < boostRoad.transform.childCount; i++)
        {
            boostRoadDiamonds.Add(boostRoad.transform.GetChild(i).GetComponent<Diamond>());
        }
    }

    /// <summary>
    /// Time scale, root scale and endless count reset only on the first play, so replays keep the
    /// current speed; the beat clock is restarted every time.
    /// </summary>
    public void Reset()
    {
        if(GameController.c.replayCount == 0)
        {
            UpdateTimeScale(true);
            timeScaleRoot = timeScale;
            endlessMode = 0;
        }

        trustTime = 0;
        beginTime = Time.time;
    }

    /// <summary>
    /// Lifts the ball one jump height above its current spot and clears the trail, so the move
    /// leaves no streak.
    /// </summary>
    public void Reset_PositionScale()
    {
        transform.localScale = scaleOriginal;
        transform.localPosition = transform.localPosition + Vector3.up * RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight);
        transform.rotation = ballRotation;
        gameObject.SetActive(true);
        if (trail != null)
            trail.Clear();
    }


    //--------------------------------------------------------------
    void Update()
    {
        // Works on a copy of the position and writes it back once, after every axis has been
        // updated.
        playerPosition = transform.position;

        float dt = Time.deltaTime;
        // Caps the step at 0.03 s, so after a frame spike the ball moves less than the real
        // elapsed time.
        if (dt > 0.03f)
            dt = 0.03f;

        if (GameController.c.game && allowForward)
        {
            if (GameController.c.isBoost)
            {
                playerPosition.y += boostSpeed * dt;
                cameraFollowPosition = transform.position;

                // The boost is cancelled BOOST_SMOOTH_TIME early, so the 0.5 s slow-down in
                // ReduceSpeed finishes right at boostTime; the boosting flag makes this happen
                // once even though isBoost stays true until then.
                if (Time.time - boostStartTime > boostTime - BOOST_SMOOTH_TIME)
                {
                    if (boosting)
                    {
                        Ball.b.EndBoostEffect();
                        // In level mode CancelBoost completes the level and returns false, so this
                        // frame skips forward motion and the position write.
                        if (!CancelBoost())
                            return;
                    }
                }
            }

            playerPosition.z += forwardSpeed * dt;

            if (Configuration.instance.isAutoPlay)
            {
                if (Input.GetMouseButton(0) == false)
                {
                    // Eases X from where the jump began toward the target block using the default
                    // curve over the jump's duration; for example, at half the jump with a curve
                    // value of 0.5, starting at 0 with the target at 4, X becomes 2.
                    if (destinationObj != null)
                        playerPosition.x = Configuration.instance.defaultCurve.Evaluate(autoCurTime / autoTime) * (destinationObj.position.x - autoCurrentX) + autoCurrentX;
                }
                else
                    autoCurrentX = playerPosition.x;

                autoCurTime += dt;

            }

            transform.position = playerPosition;
        }

        if(customUseGravity)
        {
            // While the fader canvas is showing, the ball is hidden and does not fall.
            if (!SceneFader.instance.canvas.activeSelf)
            {
                playerPosition.y += customVelocity * dt;
                // Semi-implicit step: position uses the old velocity, then gravity is applied to
                // the velocity.
                customVelocity += customGravity * dt;
                transform.position = playerPosition;
                if (!Ball.b.ballBody.activeSelf)
                {
                    Ball.b.ballBody.SetActive(true);
                }
            }
            else
            {
                Ball.b.ballBody.SetActive(false);
            }
        }

        if(maxVelocity > 0)
            transform.localScale = scaleOriginal - Math.Sign(customVelocity) * Vector3.up * Mathf.Abs((customVelocity / maxVelocity)) * 0.6f;    
    }

    //----- Boosting Function ----
    public void SetBoost()
    {
        // Starts a boost: gravity is switched off, the boost road and its diamonds are laid out
        // above the ball, music pauses for the boost's length, and the explosion effect runs.
        GameController.c.ResetBonusScore();
        GameController.c.isBoost = true;
        if (GameController.c.speedUpPlusEffect != null)
        {
            GameController.c.speedUpPlusEffect.gameObject.SetActive(true);
            GameController.c.speedUpPlusEffect.Play();
        }
        boosting = true;
        customUseGravity = false;
        customVelocity = 0f;
        boostRoad.SetActive(true);
        Colletor.boost_positionX = 0;
        Spawner.s.axisX = transform.position.x;
        boostSpeed = BOOST_SPEED;
        float _positionY = transform.position.y;
        for (int i = 0; i < boostRoadDiamonds.Count; i++)
        {
            _positionY += BOOST_ROAD_SPAN;
            // Diamonds are placed at X 0, every 15 units above the ball, in child order.
            boostRoadDiamonds[i].transform.position = Util.SetPositionXY(boostRoadDiamonds[i].transform.position, 0, _positionY);
            boostRoadDiamonds[i].Show();
        }

        boostStartTime = Time.time;

        // Rounds the boost down to whole jump periods; for example, with a 0.6 s jump, 5 % 0.6 =
        // 0.2, so boostTime is 4.8.
        boostTime = BOOST_TIME - BOOST_TIME % (Spawner.s.jumpTime / timeScale);
        // Adding the boost to trustTime keeps the next Jump's beat check from treating the boost
        // as lost time.
        trustTime += boostTime;

        // Orders blocks from lowest to highest Y, which ReduceSpeed relies on when it re-lays them
        // by index.
        Spawner.s.blockList.Sort(delegate (Block a, Block b)
        {
            var abc = a.transform.position;
            return abc.y.CompareTo(b.transform.position.y);
        });
        Spawner.s.SwitchBackGround(boostTime);

        // Saves the music position before the smooth pause that lasts through the boost.
        Spawner.s.savedMusicTime = SuperpoweredSDK.instance.GetPosition();
        SuperpoweredSDK.instance.SmoothPause(boostTime, false);

        StartCoroutine(EffectExplosion());

        if (GameController.c.isLevel)
        {
            UIController.ui.levelUI.PassLevelEffect();
        }
    }

    /// <summary>
    /// Returns false when the level is completed instead of resuming play; Update uses that to stop
    /// processing the frame.
    /// </summary>
    public bool CancelBoost()
    {

        boosting = false;
        if(GameController.c.isLevel)
        {
            boostRoad.gameObject.SetActive(false);
            GameController.c.CompleteLevel();
            return false;
        }
        StartCoroutine(ReduceSpeed());
        return true;
    }

    /// <summary>
    /// Aborts any boost, effect or fly-in coroutine and puts the ball, forward motion and camera
    /// height back to their non-boost values.
    /// </summary>
    public void CleanBoost()
    {
        StopAllCoroutines();
        GameController.c.isBoost = false;
        customUseGravity = false;
        allowForward = false;

        boostRoad.SetActive(false);

        customVelocity = 0;
        customGravity = 0;
        Vector3 pmain = Follow.f.mainCamera.transform.localPosition;
        // 6 is the normal camera height that the boost effects move away from and back to.
        pmain.y = 6;
        Follow.f.mainCamera.transform.SetLocalPosition(pmain);
        Follow.f.glowEffect_0.gameObject.SetActive(false);
    }

    IEnumerator EffectExplosion()
    {
        // The ball holds still for a moment and is lifted 2.5 units while the explosion starts.
        boostSpeed = 0;
        Vector3 pos = Ball.b.transform.position;
        pos.y = pos.y + 2.5f;
        Ball.b.transform.position = pos;

        StartCoroutine(BoostSphereEffect(0.4f));

        GameController.c.isCanControl = false;
        // A zero-second wait still resumes on a later frame, so control stays off for at least one
        // frame.
        yield return new WaitForSeconds(0f);

        // Re-bases the drag input on the current mouse and ball X, so steering continues from here
        // without a jump.
        GameController.c.mousePos = Input.mousePosition;
        GameController.c.centerX = Ball.b.transform.position.x;
        boostSpeed = BOOST_SPEED;
        GameController.c.isCanControl = true;
        StartCoroutine(BoostSpeedEffect(BOOST_SMOOTH_TIME));
    }

    public void Shake(Transform trans, float timer)
    {
        // The jitter is centred on the ball's position captured here, whatever transform is being
        // shaken.
        originalPos = Ball.b.transform.position;
        StartCoroutine(_Shake(trans, timer));
    }

    IEnumerator _Shake(Transform trans, float timer)
    {

        float shakeAmount = 0.3f;

        Quaternion originalRotation = trans.rotation;

        if (timer > 0)
        {
            // The step size comes from the first frame's deltaTime only, so the effect runs a
            // fixed number of frames; for example, a 0.3 s timer at 0.02 s per frame takes 15
            // frames.
            float delta = Time.deltaTime / timer, i = 0.0f;

            while (i < 1.0f)
            {

                i += delta;

                trans.position = originalPos + UnityEngine.Random.insideUnitSphere * shakeAmount;
                yield return null;

            }
        }
        trans.rotation = originalRotation;
    }

    /// <summary>
    /// Ends a boost: blocks are re-laid from the ball's height, diamonds ahead are hidden, the
    /// boost speed ramps down, and gravity takes over.
    /// </summary>
    IEnumerator ReduceSpeed()
    {
        Spawner.s.axisX = transform.position.x;
        Spawner.s.ResetBlockSize();
        Spawner.s.PrepareStage(true, false);

        if (GameController.c.isLevel)
        {
            // Level mode starts the blocks 5.5 spans above the ball, all on the spawn axis.
            float _positionY = transform.position.y + 5.5f * RemoteCfg.GetFloat(RemoteCfg.Key.Block_Span);
            Spawner.s.extraPositionY = 0f;
            for (int i = 0; i < Spawner.s.blockList.Count; i++)
            {
                Spawner.s.blockList[i].transform.position = Util.SetPositionXY(Spawner.s.blockList[i].transform.position, Spawner.s.axisX, _positionY);
                Spawner.s.blockList[i].ResetBlockState();
                _positionY += RemoteCfg.GetFloat(RemoteCfg.Key.Block_Span);

                // After the loop this holds the position of the last, highest block.
                Spawner.s.maxPosition = Spawner.s.blockList[i].transform.position;
            }

            Spawner.s.MoveSecondBlock();
        }
        else
        {
            // Endless mode starts half a span below the ball, so the fifth block sits 3.5 spans
            // above it.
            float _positionY = transform.position.y - 0.5f * RemoteCfg.GetFloat(RemoteCfg.Key.Block_Span);
            Spawner.s.extraPositionY = 0f;
            for (int i = 0; i < Spawner.s.blockList.Count; i++)
            {
                // The fifth block is moved under the ball's X; the axis was just set to it, so the
                // ball is always within reach.
                if (i == 4)
                {
                    Spawner.s.blockList[i].transform.position = Util.SetPositionXY(Spawner.s.blockList[i].transform.position, transform.position.x, _positionY);
                    Spawner.s.blockList[i].ResetBlockState();
                }
                else
                {
                    Spawner.s.blockList[i].transform.position = Util.SetPositionY(Spawner.s.blockList[i].transform.position, _positionY);
                    Spawner.s.blockList[i].ResetBlockState();
                }
                _positionY += RemoteCfg.GetFloat(RemoteCfg.Key.Block_Span);

                Spawner.s.maxPosition = Spawner.s.blockList[i].transform.position;
            }
            // Autoplay aims at the queue: it holds the blocks after the landing block, in their new order.
            Spawner.s.blockQueue.Clear();
            for (int i = 5; i < Spawner.s.blockList.Count; i++)
                Spawner.s.blockQueue.Enqueue(Spawner.s.blockList[i]);
        }

        for (int i = 0; i < boostRoadDiamonds.Count; i++)
        {
            // Hides diamonds above a point four spans below the ball, which covers those still
            // ahead of it.
            if (boostRoadDiamonds[i].transform.position.y > transform.position.y - RemoteCfg.GetFloat(RemoteCfg.Key.Block_Span) * 4f)
                boostRoadDiamonds[i].gameObject.SetActive(false);
        }

        StartCoroutine(ReduceSpeedEffect(0.4f));

        float t = 0.0f;
        while (t < BOOST_SMOOTH_TIME)
        {
            t += Time.deltaTime;
            // Linear slow-down from BOOST_SPEED to 0 over BOOST_SMOOTH_TIME, driven by real frame
            // time.
            boostSpeed = Mathf.Lerp(BOOST_SPEED, 0f, (t / BOOST_SMOOTH_TIME));
            yield return null;
        }

        // Only after the slow-down does Update stop adding boost speed, and gravity resumes.
        GameController.c.isBoost = false;
        customUseGravity = true;
        boostRoad.SetActive(false);
    }

    /// <summary>
    /// Pans the camera from height 6 down to -3 as the boost starts.
    /// </summary>
    IEnumerator BoostSpeedEffect(float timer)
    {
        if (timer > 0)
        {
            float delta = Time.deltaTime / timer, i = 0.0f;
            while (i < 1.0f)
            {
                i += delta;
                Vector3 cPos = Follow.f.mainCamera.transform.localPosition;
                cPos.y = Mathf.Lerp(6, -3, i);
                Follow.f.mainCamera.transform.SetLocalPosition(cPos);
                yield return null;
            }
        }
    }

    IEnumerator BoostCircleEffect(float timer)
    {
        // Waits 0.2 s, then fades the glow from clear to half alpha while scaling it from 0 to 1.
        yield return new WaitForSeconds(0.2f);

        Color color = Color.white;
        color.a = 0;
        Follow.f.glowEffect_0.color = color;
        Follow.f.glowEffect_1.color = color;
        Follow.f.glowEffect_0.transform.SetScale(0);
        Follow.f.glowEffect_0.gameObject.SetActive(true);

        if (timer > 0)
        {
            float delta = Time.deltaTime / timer, i = 0.0f;
            while (i < 1.0f)
            {
                i += delta;
                color.a = Mathf.Lerp(0, 0.5f, i);

                Follow.f.glowEffect_0.color = color;
                Follow.f.glowEffect_1.color = color;
                float scale = Mathf.Lerp(0, 1, i);
                Follow.f.glowEffect_0.transform.SetScale(scale);
                yield return null;
            }
        }

        Follow.f.glowEffect_0.transform.SetScale(1);
    }

    /// <summary>
    /// Grows the explosion sprite from scale 1 to 25 while fading it to half alpha, then hides it.
    /// </summary>
    IEnumerator BoostSphereEffect(float timer)
    {
        StartCoroutine(BoostCircleEffect(BOOST_SMOOTH_TIME));
        Follow.f.explosionEffect.SetPosition(Ball.b.transform.position);
        Follow.f.explosionEffect.SetScale(1);
        Follow.f.explosionEffect.gameObject.SetActive(true);

        Color color = Color.white;
        float maxAlpha = 1;
        color.a = maxAlpha;
        SpriteRenderer spr_0 = Follow.f.explosionEffect.GetChild(0).gameObject.GetComponent<SpriteRenderer>();
        SpriteRenderer spr_1 = Follow.f.explosionEffect.GetChild(1).gameObject.GetComponent<SpriteRenderer>();
        spr_0.color = color;
        spr_1.color = color;

        if (timer > 0)
        {
            float delta = Time.deltaTime / timer, i = 0.0f;
            while (i < 1.0f)
            {
                i += delta;

                float scale = Mathf.Lerp(1, 25, i);
                Follow.f.explosionEffect.transform.SetScale(scale);

                color.a = Mathf.Lerp(maxAlpha, 0.5f, i);
                spr_0.color = color;
                spr_1.color = color;


                yield return null;
            }
        }
        Follow.f.explosionEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reverses the boost visuals: the glow fades from half alpha to clear while growing to 10, and
    /// the camera returns from -3 to 6.
    /// </summary>
    IEnumerator ReduceSpeedEffect(float timer)
    {

        Color color = Color.white;
        color.a = 0.5f;
        Follow.f.glowEffect_0.color = color;
        Follow.f.glowEffect_1.color = color;
        Follow.f.glowEffect_0.transform.SetScale(1);


        if (timer > 0)
        {
            float delta = Time.deltaTime / timer, i = 0.0f;
            while (i < 1.0f)
            {
                i += delta;

                color.a = Mathf.Lerp(0.5f, 0, i);
                Follow.f.glowEffect_0.color = color;
                Follow.f.glowEffect_1.color = color;

                float scale = Mathf.Lerp(1, 10, i);
                Follow.f.glowEffect_0.transform.SetScale(scale);

                Vector3 cPos = Follow.f.mainCamera.transform.localPosition;
                cPos.y = Mathf.Lerp(-3, 6, i);
                Follow.f.mainCamera.transform.SetLocalPosition(cPos);

                yield return null;
            }
        }
        Follow.f.glowEffect_0.gameObject.SetActive(false);
    }

    //---Start Gravity---

    public IEnumerator FlyBottom()
    {
        // Flies the ball up from 50 units below its target, one jump height over the first block,
        // along flyCurve in one jump period, then starts a drop.
        customUseGravity = false;
        customVelocity = 0;
        Vector3 des = Spawner.s.blockList[0].transform.position + Vector3.up * RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight);
        transform.position = des - Vector3.up * 50f;
        if (trail != null)
            trail.Clear();

        float flytime = Spawner.s.jumpTime / timeScale;
        float t = 0;
        while(t < flytime)
        {
            t += Time.deltaTime;
            // The offset is flyCurve sampled from 1 to 0, so the curve's value at 1 sets the start
            // offset and its value at 0 sets the landing offset.
            transform.position = des - Vector3.up * 50f * flyCurve.Evaluate(1 - t/flytime);
            yield return null;
        }

        transform.position = des;
        customUseGravity = true;
        // A drop keeps velocity 0 from above, so the ball falls from rest under the new gravity.
        Jump(JUMP_TYPE.DROP);
    }

    /// <summary>
    /// Sets gravity and launch speed for one arc and keeps landings on the beat; a HYPER jump is
    /// 2.4 times higher and twice as long.
    /// </summary>
    public bool Jump(JUMP_TYPE jt = JUMP_TYPE.NORMAL)
    {
        float tmpJumpTime = 0;
        tmpJumpTime = Spawner.s.jumpTime / timeScale;
        float jumpHeight = RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight);
        if (jt == JUMP_TYPE.HYPER)
        {
            jumpHeight = jumpHeight * 2.4f;
            tmpJumpTime = tmpJumpTime * 2;
        }
        float jumpTime = tmpJumpTime;
        if (GameController.c.game && jt != JUMP_TYPE.DROP)
        {
            cameraFollowPosition = transform.position;

            // If the music stopped: the first jump starts it, and a later jump past Block_Total
            // blocks starts the next song and restarts the beat clock.
            if (SuperpoweredSDK.instance.IsPlaying() == false && !GameController.c.isSwitchingLevel)
            {
                bool isNextSong = GameController.c.GetScore() > RemoteCfg.GetInt(RemoteCfg.Key.Block_Total);
                if (!allowForward)
                {
                    Spawner.s.PlayMusic(isNextSong);
                }
                else if (isNextSong)
                {
                    Spawner.s.PlayMusic();
                    trustTime = 0;
                    beginTime = Time.time;
                    timeScaleRoot = timeScale;
                    endlessMode++;
                }

            }
            else
            {
                Spawner.s.savedMusicTime = SuperpoweredSDK.instance.GetPosition();
            }

            if (Spawner.s.spawnCount >= RemoteCfg.GetInt(RemoteCfg.Key.BoosterInterval))
            {
                UpdateTimeScale();
            }

            trustTime = trustTime + tmpJumpTime;
            // Remaining time until this landing is due on the beat clock.
            jumpTime = trustTime - (Time.time - beginTime);

            // If less than half a period is left, the jump is lengthened by one extra beat; for
            // example, with a 0.5 s period and 0.2 s left, the jump becomes 0.7 s and trustTime
            // grows by 0.5.
            if (jumpTime < tmpJumpTime / 2)
            {
                jumpTime = jumpTime + tmpJumpTime;
                trustTime = trustTime + tmpJumpTime;
            }

            // Applies only a fifth of the timing error per jump; for example, 0.4 s left with a
            // 0.5 s period gives (0.4 − 0.5) / 5 + 0.5 = 0.48 s.
            jumpTime = (jumpTime - tmpJumpTime) / 5 + tmpJumpTime;
            if (!UIController.ui.gameui.activeSelf)
                allowForward = true;
        }
        else
        {
            allowForward = false;
        }
        float gravity;
        // With gravity v², the rise through jumpHeight takes √(2h)/v and the fall through
        // jumpHeight − Block_Span takes √(2(h−s))/v, so the arc lasts jumpTime and lands
        // Block_Span above take-off; this needs jumpHeight ≥ Block_Span.
        float vspeed = (Mathf.Sqrt(2 * jumpHeight) + Mathf.Sqrt(2 * (jumpHeight - RemoteCfg.GetFloat(RemoteCfg.Key.Block_Span)))) / jumpTime;
        customGravity = -Mathf.Pow(vspeed, 2);
        // |g| × drop time equals √(2h|g|), the launch speed that reaches exactly jumpHeight.
        gravity = Mathf.Abs(customGravity) * GetDropTime(jumpHeight);
        if (jt != JUMP_TYPE.DROP)
            customVelocity = gravity;


        maxVelocity = Mathf.Abs(customVelocity);

        //Auto Play
        if (Configuration.instance.isAutoPlay && allowForward)
        {
            autoCurrentX = transform.position.x;
            if (Spawner.s.blockQueue.Count > 0)
            {
                // Takes the next block from the queue as the autoplay target; if the queue is
                // empty, the previous target is kept.
                destinationObj = Spawner.s.blockQueue.Dequeue().transform;
            }
            autoTime = jumpTime;
            autoCurTime = 0;
        }

        return true;
    }

    private float GetDropTime(float height)
    {
        // Time to fall height h from rest under customGravity, which must be negative.
        return Mathf.Sqrt(2 * height / (-1 * customGravity));
    }

    private float GetDropHeight(float t)
    {
        // Distance fallen from rest after time t under customGravity.
        return -1 * customGravity * t * t / 2;
    }

    private float GetGravity(float height, float t)
    {
        // Gravity that makes a fall of height h take time t; it is negative.
        return -2 * height / Mathf.Pow((t), 2);
    }

    public float GetJumpTime()
    {
        return Spawner.s.jumpTime / timeScale;
    }

    /// <summary>
    /// With UpSpeed enabled for a non-local song, the speed comes from a target BPM; otherwise it
    /// comes from the spawn-count table, unless this is a reset, which forces 1 without touching
    /// forwardSpeed or playback.
    /// </summary>
    public void UpdateTimeScale(bool isReset = false)
    {
        if(RemoteCfg.GetBool(RemoteCfg.Key.UpSpeed_Enable) && !RemoteFilesData.instance.IsLocalSong(Spawner.s.song.path))
        {
            // Target BPM grows by the step for each rule level from the minimum; it is capped at
            // the maximum, and only when not capped is it raised to at least the song's BPM.
            float bpm = CoreData.GetGameRuleLevel() * RemoteCfg.GetInt(RemoteCfg.Key.UpSpeed_StepBpm) + RemoteCfg.GetInt(RemoteCfg.Key.UpSpeed_MinBpm);
            if (bpm > RemoteCfg.GetInt(RemoteCfg.Key.UpSpeed_MaxBpm))
                bpm = RemoteCfg.GetInt(RemoteCfg.Key.UpSpeed_MaxBpm);
            else if (bpm < Spawner.s.bmp)
                bpm = Spawner.s.bmp;
            timeScale = bpm / (float)Spawner.s.bmp;
            // Forward speed covers one Block_SpanZ per jump period, so each landing lines up with
            // a block in Z.
            forwardSpeed = RemoteCfg.GetFloat(RemoteCfg.Key.Block_SpanZ) / GetJumpTime();
            SuperpoweredSDK.instance.SetSpeed(timeScale);
        }
        else if (isReset)
        {
            timeScale = 1f;
        }
        else
        {
            timeScale = GetTimeScale();
            forwardSpeed = RemoteCfg.GetFloat(RemoteCfg.Key.Block_SpanZ) / GetJumpTime();
            SuperpoweredSDK.instance.SetSpeed(timeScale);
        }
    }

    private float GetTimeScale()
    {
        if(GameController.c.isLevel)
        {
            return 1;
        }

        // Chooses a bucket by spawned blocks per BoosterInterval and blends within it; for
        // example, with an interval of 20 and 50 spawns, index 2 and remainder 10 give Lerp(1.1,
        // 1.2, 0.5) = 1.15.
        int index = Spawner.s.spawnCount / RemoteCfg.GetInt(RemoteCfg.Key.BoosterInterval);
        float remain = Spawner.s.spawnCount % RemoteCfg.GetInt(RemoteCfg.Key.BoosterInterval);

        if (index > 0 && index < percentIncrease.Length - 1)
        {
            return Mathf.Lerp(percentIncrease[index - 1], percentIncrease[index], remain / RemoteCfg.GetInt(RemoteCfg.Key.BoosterInterval));
        }
        else if (index == 0)
        {
            return 1;
        }

        // From index 9 onward, the last multiplier, 2.5, is used.
        return percentIncrease[percentIncrease.Length - 1];
    }
}
