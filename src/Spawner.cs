/*
 * Keeps a fixed pool of block objects and places them one after another up and along the track
 * while a song plays, recycling each block once the ball has used it. Awake builds the pool from
 * the template block and derives the beat interval from the song. gamePrepare or gameContinue run
 * ResetGame, which calls PrepareStage so that gameStageId is valid and then calls Spawn on every
 * pooled block; afterwards HitByColector respawns blocks one at a time. PrepareStage chooses the
 * next stage config and sets windows, counted in spawnCount, that Spawn checks to decide each
 * block's x position, size, decorations and booster. Hit plays the landing effects, and
 * SwitchBackGround and BackgroundTransition recolour the scene between stages.
 */
using ContentReader;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Registers itself with GameController in Start; Awake also stores this instance in the static
/// field s.
/// </summary>
public class Spawner : MonoBehaviour,GameSubscriber
{
    public GameObject block;
    public GameObject boostObj;
    public GameObject followCamera;
    public static Spawner s;

    [HideInInspector]
    public float bmp;
    [HideInInspector]
    public float jumpTime;

    [HideInInspector]
    public int spawnCount = 0;
    /// <summary>
    /// Song start offset used by PlayMusic. Awake pulls it back by one beat when it is longer than
    /// a beat.
    /// </summary>
    private float delayTime = 0.0f;
    
    /// <summary>
    /// Pool of blocks built in Awake. Each block is named after its index, which is the name
    /// GetBlockByName looks up.
    /// </summary>
    public List<Block> blockList = new List<Block>();

    /// <summary>
    /// X position of the previously spawned block. Spawn uses it to send the next block to the
    /// other side of axisX.
    /// </summary>
    private float prevPosX = 0;
    [HideInInspector]
    public float fullTime;

    [HideInInspector]
    public Vector3 blockScale;

    private GameObject cloneTrees;

    [HideInInspector]
    public float savedMusicTime;

    /// <summary>
    /// Background images indexed by currentBg. Code that reads them checks the array length first,
    /// because the array may hold fewer entries than colorSet.
    /// </summary>
    public Image[] bgsIm;
    public ColorSet[]colorSet;
    private List<SpriteRenderer> colorySprites = new List<SpriteRenderer>();
    public Color[] comboColors;
    [HideInInspector]
    public int themeId;

    [HideInInspector]
    public int currentBg;
    [HideInInspector]
    public Item song;
    private int bestScore;

    private Coroutine bgCoroutine;
    private bool onTransition;

    /// <summary>
    /// Makes sure the NEW_HIGHSCORE banner shows at most once per prepared game. gamePrepare starts
    /// it as true when there is no best score yet.
    /// </summary>
    private bool showedHighScore;
    /// <summary>
    /// A single curve reused on every hit, so that each hit only has to update the constant.
    /// </summary>
    private ParticleSystem.MinMaxCurve brustGravityModifier = new ParticleSystem.MinMaxCurve(0);

    /// <summary>
    /// Inclusive spawnCount windows in which blocks get a combo ring or a diamond; -1 means there
    /// is no window.
    /// </summary>
    private int comboTriggerStart = -1, comboTriggerEnd = -1;
    private int diamondTriggerStart = -1, diamondTriggerEnd = -1;
    private Vector3 comboScale = Vector3.zero;

    /// <summary>
    /// Flipped by every Stretch and Switching block, so that consecutive blocks of those stages
    /// land on alternating sides.
    /// </summary>
    private int switchingSign = 1;
    /// <summary>
    /// Position of the most recently placed block; the next block is stacked relative to it.
    /// </summary>
    public Vector3 maxPosition = Vector3.zero;
    
    /// <summary>
    /// Colour indices not yet used in the current round. GetRandomColorIndex removes one per call
    /// and refills the list once it is empty.
    /// </summary>
    private List<int> alreadySelected = new List<int>();
    /// <summary>
    /// Inclusive spawnCount window of the current stage, set by PrepareStage.
    /// </summary>
    private int stageTriggerStart, stageTriggerEnd;
    private float currentBlockSize;
    [HideInInspector]
    public float extraPositionY = 0.0f;

    private ParticleSystem.Burst psBrustNormal;
    private ParticleSystem.Burst psBrustDouble;
    /// <summary>
    /// Picked from 0 to 2 for each Relax stage: 1 shifts axisX by +5 per block, 2 shifts it by -5,
    /// and 0 keeps it still.
    /// </summary>
    private int relaxCount = -1;
    /// <summary>
    /// Blocks in the order they were placed; gameStart drops the first entry.
    /// </summary>
    public Queue<Block> blockQueue = new Queue<Block>();
 

    public GameObject paintDrop;
    /// <summary>
    /// Stages prepared since the last background switch, compared against
    /// ShowBoosterAfterStageCount in endless mode.
    /// </summary>
    private int stageCount = 0;

    #region "LEVEL"
    /// <summary>
    /// Read from PlayerPrefs. In endless mode a value below 10 keeps the last config out of the
    /// random stage pick, and a value of exactly 10 adds one to the difficulty.
    /// </summary>
    private int playCount;
    private int gameStageId;
    private int prevStageId = 0;
    /// <summary>
    /// Stage config ids, in order, for level mode; StartNewLevel fills the list and PrepareStage
    /// walks through it with stageArrayId.
    /// </summary>
    public List<int> stageArray = new List<int>();
    private int difficultyId;
    /// <summary>
    /// Running difficulty value in level mode. GetDificultyId resets it or multiplies it and then
    /// maps it to an id from 0 to 3.
    /// </summary>
    private float currentDifficulty;
    /// <summary>
    /// spawnCount at which level mode places the final booster block and after which Spawn stops
    /// placing blocks.
    /// </summary>
    public int endGameTrigger = -1;
    /// <summary>
    /// Horizontal centre line of the track. Relax stages shift it, and blocks outside a stage
    /// window sit on it.
    /// </summary>
    public float axisX;
    private int maxStage;
    /// <summary>
    /// Position in stageArray; -1 means no stage has been taken yet, so the next PrepareStage reads
    /// index 0.
    /// </summary>
    private int stageArrayId = -1;
    private int movingType = 1;
    [HideInInspector]
    public Block lastMovingObject;
    #endregion
    void Awake()
    {
        // Builds the stage config before anything indexes GAME_CONFIG.config.
        GAME_CONFIG.CreateConfig();
        s = this;
        themeId = CoreData.GetSelectedTheme();
        // The pool, the song and the timing values are only set up when the audio engine reports
        // ready; otherwise blockList stays empty.
        if(SuperpoweredSDK.instance!=null&&SuperpoweredSDK.instance.IsReady())
        {

        song =CoreData.instance.GetCurrentSong();
        delayTime = song.startTime;
        bmp = song.bmp;
        jumpTime = 60f/bmp;
        // With a bmp of 120 (jumpTime 0.5) and a startTime of 1.3, delayTime becomes 0.8; a
        // startTime of 0.4 stays unchanged.
        if(delayTime > jumpTime) delayTime -= jumpTime;
        fullTime = SuperpoweredSDK.instance.musicLength - delayTime;
        blockScale = block.transform.Find("Square").localScale;
        blockList = new List<Block>();
        if(blockList.Count==0)
        {
            // The template block itself becomes pool entry "0".
            var bl= block.transform.GetComponent<Block>();
            bl.name = blockList.Count.ToString();
            blockList.Add(bl);
            bl.Make();

            // Creates Block_Total - 1 clones, so the pool holds Block_Total blocks, each named by
            // its list index.
            for(int i = 1; i< RemoteCfg.GetInt(RemoteCfg.Key.Block_Total); i++)
            {
                bl= (Instantiate(block) as GameObject).transform.GetComponent<Block>();                
                bl.Make();
                bl.name = blockList.Count.ToString();
                blockList.Add(bl);
            }

            // Captures the combo ring's original scale once, so that Spawn can restore it after
            // ComboEffect has enlarged the ring.
            if(comboScale==Vector3.zero)
            {
                comboScale=blockList[0].combo.transform.localScale;
            }
        }
                }        
    }

    void Start()
    {        
        GameController.c.addSubcriber (this);
    }

    /// <summary>
    /// Moves a recycled block to the next slot: stacks it above maxPosition, picks x, applies the
    /// current stage's style and decorations, and may place the booster or prepare the next stage.
    /// spawnCount increases even when the method returns early, so the stop checks keep failing
    /// once they have been reached.
    /// </summary>
    public void Spawn(Block bl)
    {       
        spawnCount++;
        if (GameController.c.isLevel) {
            // Level mode stops placing blocks once the count is past both the pool size and
            // endGameTrigger.
            if (spawnCount > RemoteCfg.GetInt (RemoteCfg.Key.Block_Total) && spawnCount > endGameTrigger) {
                return;
            }
        } else {
            // Endless mode stops two spawns after a stage ends once enough stages have passed for
            // the booster; that spawn is the booster block itself.
            if ((spawnCount > (stageTriggerEnd + 2)) && stageCount >= RemoteCfg.GetInt(RemoteCfg.Key.ShowBoosterAfterStageCount)) {
                return;
            }
        }

        var pos = bl.transform.position;
        float[]positions = GetMapPositions();
        int randomPosId = 0;
        // Every block after the first is stacked one span above the last placed block, so a
        // HyperJump gap lifts all the blocks after it.
        if (spawnCount > 0) {
            pos.y = RemoteCfg.GetFloat (RemoteCfg.Key.Block_Span) + maxPosition.y;
            pos.z = RemoteCfg.GetFloat (RemoteCfg.Key.Block_SpanZ) + maxPosition.z;
        } else {
            // Only reached when spawnCount is 0 or lower, so the first block sits at y and z equal
            // to 0.
            pos.y = RemoteCfg.GetFloat (RemoteCfg.Key.Block_Span) * spawnCount;
            pos.z = RemoteCfg.GetFloat (RemoteCfg.Key.Block_SpanZ) * spawnCount;
        }
        if (extraPositionY > 0f) {
            pos.y += extraPositionY;
            extraPositionY = 0f;
        }

        // The first three spawns (counts 0, 1 and 2) sit on the axis. Count 3 draws from the last
        // two offsets, both of which equal the maximum distance; with 13 offsets, Random.Range(11,
        // 13) returns 11 or 12.
        if (spawnCount <= 2) {
            pos.x = axisX;
        } else {
            if (spawnCount == 3) {
                randomPosId = Random.Range (positions.Length - 2, positions.Length);
            } else {
                randomPosId = Random.Range (0, positions.Length);
            }
            // Random.Range(0, 6) > 0 is true five times in six. A block that follows one right of
            // the axis therefore usually mirrors to the left, and otherwise, or after a block on
            // or left of the axis, goes right.
            if ((prevPosX - axisX) > 0 && Random.Range (0, 6) > 0) {
                pos.x = -positions [randomPosId] + axisX;

            } else {
                pos.x = positions [randomPosId] + axisX;
            }
        }
        bool isTiming = false;
        bool isLeft = Random.Range (0, 2) == 0;
        // Takes a copy before PrepareStage, which may run later in this call, changes movingType
        // for the next stage.
        int _movingType = movingType;
        bl.ResetBlockState ();
        // Only blocks inside the stage window get the stage's behaviour. Outside it the else
        // branch resets the size and puts the block back on axisX, discarding the random x above.
        if (spawnCount >= stageTriggerStart && spawnCount <= stageTriggerEnd) {
            switch (GAME_CONFIG.config [gameStageId].type) {
            case GAME_STAGE.Stretch:
                // Stretch blocks alternate between the far left and the far right offsets.
                switchingSign *= -1;
                pos.x = switchingSign * positions [positions.Length - 1] + axisX;
                break;
            case GAME_STAGE.NonStop:

                if (bl.cone != null) {
                    bl.cone.SetActive (false);
                }
                // Hit checks this flag to sink this block and the blocks below it.
                bl.isNoneStop = true;

                break;
            case GAME_STAGE.Timing:
                isTiming = true;
                break;
            case GAME_STAGE.Aiming:
                break;
            case GAME_STAGE.Relax:
					// The first block of a Relax stage stays where it is; each later block moves
					// the axis by 5, so a four-block stage with relaxCount 1 ends 15 to the right.
					if(spawnCount>stageTriggerStart){
						if(relaxCount==1){
                    		axisX += 5;
						}else if(relaxCount==2){
                   		 axisX -= 5;
						}
					}
				
                bl.diamond.Show();
                foreach (Diamond dm in bl.diamondExtra) {
                    dm.Show ();
                }
                pos.x = axisX;
                if (bl.cone != null) {
                    bl.cone.SetActive (false);
                }
                break;
            case GAME_STAGE.HyperJump:
                bl.clylinderSub.SetActive (true);
                bl.hyperJumpFlag.SetActive (true);
                // Lifts the following block by two extra spans. Spawn applies and clears this on
                // its next call.
                extraPositionY = RemoteCfg.GetFloat (RemoteCfg.Key.Block_Span) * 2;
                break;
            case GAME_STAGE.Switching:
                bl.switchingFlag.gameObject.SetActive (true);
                switchingSign *= -1;
                bl.switchingSign = switchingSign;
                // Side depends on this block's own sign and the global sign, which Hit flips on
                // every landing.
                pos.x = (switchingSign * Block.switchingSignGlobal * -1) * positions [positions.Length - 1] + axisX;
                break;
            }
            // Width and depth come from the stage config for the current difficulty; NonStop
            // blocks are also half height.
            bl.sq.transform.localScale = bl.sq.transform.localScale.SetPositionXZ_Ratio (GAME_CONFIG.config [gameStageId].blockSize [difficultyId], GAME_CONFIG.config [gameStageId].blockSize [difficultyId]);
            if (GAME_CONFIG.config [gameStageId].type == GAME_STAGE.NonStop) {
                bl.sq.transform.localScale = bl.sq.transform.localScale.SetPositionY (0.5f);
            } else {
                bl.sq.transform.localScale = bl.sq.transform.localScale.SetPositionY (1);
            }
        } else {
            bl.sq.transform.localScale = bl.sq.transform.localScale.SetPositionXZ_Ratio (1, 1);
            bl.sq.transform.localScale = bl.sq.transform.localScale.SetPositionY (1);                       
            pos.x = axisX;
        }
        bl.transform.position = pos;            
        maxPosition = pos;                    
        prevPosX = pos.x;
        #region "Combo and Diamond"
        // Combo rings and diamonds are skipped in Relax and HyperJump stages and when
        // GameController.c.game is false.
        if (GAME_CONFIG.config[gameStageId].type != GAME_STAGE.Relax && GAME_CONFIG.config[gameStageId].type != GAME_STAGE.HyperJump &&GameController.c.game) {
            if (spawnCount <= comboTriggerEnd && spawnCount >= comboTriggerStart) {
                bl.combo.SetActive (true);
                bl.combo.transform.localScale = comboScale;                    
                var trans_co = colorSet [currentBg].combo;
                // The ring tint starts at alpha 50/255, the same value ComboEffect fades from.
                trans_co.a = 50.0f / 255.0f;
                bl.comboMa.SetColor ("_TintColor", trans_co);   
                bl.combo.transform.SetScale(0.035f); 
                bl.combo.transform.SetLocalPosition(new Vector3(0,2.5f,0));
                bl.comboPar.gameObject.SetActive(true);
                bl.comboPar.startColor=colorSet[currentBg].combo;
                ParticleSystem.ShapeModule parEm=bl.comboPar.shape;
                parEm.radius = (comboScale.x * 18);
                bl.comboPar.Play();
                // Particle speed grows with the ball's time scale: 1.0 gives 4 and 1.1 gives 7.
                bl.comboPar.startSpeed=4+(Ball.b.ph.timeScale-1)*30;
            } else {
                bl.combo.SetActive (false);
            }
            if (spawnCount >= diamondTriggerStart && spawnCount <= diamondTriggerEnd) {
                bl.diamond.Show ();
            }
        }
        #endregion 
        #region "Switching and Boost Block"                                    

        // Two spawns after a stage ends, the block carries a banner with the next stage's
        // localized type name. This only happens when difficulty is forced and a next entry exists
        // in stageArray.
        if ((spawnCount == (stageTriggerEnd + 2)) && RemoteCfg.GetInt (RemoteCfg.Key.Difficulty_ForceUpdate) > 0 && stageArrayId + 1 < stageArray.Count) {
            bl.lineBreak.gameObject.SetActive (true);
            bl.lineBreak.SetText (LocalizationManager.instance.GetLocalizedValue (GAME_CONFIG.config [stageArray [stageArrayId + 1]].type.ToString ().ToUpper ()));
        } else {
            // After the pool has been used twice over, the banner appears once the score is within
            // baseScore × (Block_Total - 2) of the best. With a best of 100, a base of 2 and
            // Block_Total 7, it appears from a score of 90.
            if (spawnCount > blockList.Count * 2 && !showedHighScore && GameController.c.GetScore () >= bestScore - GameController.c.GetBaseScore () * (RemoteCfg.GetInt (RemoteCfg.Key.Block_Total) - 2)) {
                showedHighScore = true;
                bl.lineBreak.gameObject.SetActive (true);
                bl.lineBreak.SetText (LocalizationManager.instance.GetLocalizedValue ("NEW_HIGHSCORE"));
            }
        }
        // The booster block replaces any timing movement, combo ring or diamond on this block.
        if ((!GameController.c.isLevel && (spawnCount == (stageTriggerEnd + 2)) && stageCount >= RemoteCfg.GetInt (RemoteCfg.Key.ShowBoosterAfterStageCount)) || spawnCount == endGameTrigger) {
            isTiming = false;
            boostObj.SetActive (true);
            boostObj.transform.SetParent (bl.transform, false);                 
            bl.combo.SetActive (false);
            bl.diamond.Hide ();
            bl.clylinderSub.SetActive (true);
            bl.boostFlag.SetActive (true);
        } else {
            // The booster is a child of the block that carried it, so it is hidden when that
            // block, matched by name, is recycled.
            if ((boostObj.transform.parent != null) && (boostObj.transform.parent.gameObject).name == (bl.gameObject).name) {
                boostObj.SetActive (false);
            }
            // This fires on the spawn two after the stage end. PrepareStage then moves
            // stageTriggerStart past spawnCount, so it runs once per stage, and newBackground
            // false makes it increment stageCount.
            if ((spawnCount >= (stageTriggerEnd + 2))) {
                if (stageCount < RemoteCfg.GetInt (RemoteCfg.Key.ShowBoosterAfterStageCount) || GameController.c.isLevel) {
                    PrepareStage (false, false);
                }
            }
        }
        #endregion

        blockQueue.Enqueue(bl);
        bl.Moving (isTiming, isLeft, false, _movingType);
        if (isTiming) {
            lastMovingObject = bl;
        }      
    }

    /// <summary>
    /// Half the configured horizontal distance for the current stage and difficulty, used as the
    /// largest x offset from axisX.
    /// </summary>
    public float GetMaxDistance()
    {
        return GAME_CONFIG.config[gameStageId].distanceHorizontal[difficultyId] / 2.0f;
    }

    /// <summary>
    /// Thirteen offsets: five evenly spaced from 2 up toward the maximum, then eight equal to the
    /// maximum, so a uniform pick lands at the full distance 8 times in 13. With a maximum of 7 the
    /// offsets are 2, 3, 4, 5, 6, then 7 eight times.
    /// </summary>
    private float[] GetMapPositions()
    {
        const float startPos = 2.0f;
        float maxValue = GetMaxDistance();
        float[] ret = new float[] {startPos,
                            startPos + 0.2f * (maxValue-startPos),
                            startPos + 0.4f * (maxValue-startPos),
                            startPos + 0.6f * (maxValue-startPos),
                            startPos + 0.8f * (maxValue-startPos),
                            maxValue,
                            maxValue,
                            maxValue,
                            maxValue,
                            maxValue,
                            maxValue,
                            maxValue,
                            maxValue
        };
        return ret;
    }

    public int GetDificultyId(bool isStart=false)
    {
        // A positive ForceUpdate fixes the id at ForceUpdate - 1 (2 gives 1) and leaves
        // currentDifficulty untouched.
        if (RemoteCfg.GetInt(RemoteCfg.Key.Difficulty_ForceUpdate) > 0)
            return RemoteCfg.GetInt(RemoteCfg.Key.Difficulty_ForceUpdate) - 1;
        
        int ret = 0;
        float currentStepDifficulty = 0.0f;
        float difficultyModifier = 0.0f;

        int gameLevel = CoreData.GetGameLevel();
        // Levels 1–5, 6–10 and above use separate start and multiplier settings.
        if (gameLevel <= 5)
        {
            currentStepDifficulty = RemoteCfg.GetFloat(RemoteCfg.Key.Level_PhaseA_DifficultyStart);
            difficultyModifier = RemoteCfg.GetFloat(RemoteCfg.Key.Level_PhaseA_DifficultyModify);
        }
        else
        if (gameLevel <= 10)
        {
            currentStepDifficulty = RemoteCfg.GetFloat(RemoteCfg.Key.Level_PhaseB_DifficultyStart);
            difficultyModifier = RemoteCfg.GetFloat(RemoteCfg.Key.Level_PhaseB_DifficultyModify);
        }
        else
        {
            currentStepDifficulty = RemoteCfg.GetFloat(RemoteCfg.Key.Level_PhaseC_DifficultyStart);
            difficultyModifier = RemoteCfg.GetFloat(RemoteCfg.Key.Level_PhaseC_DifficultyModify);
        }
        // The first stage resets the value; each later call multiplies it. A start of 1.0 with a
        // multiplier of 1.2 gives 1.0, 1.2 and 1.44 across three stages.
        if (isStart)
            currentDifficulty = currentStepDifficulty;
        else
            currentDifficulty *= difficultyModifier;

        // Compares the value against the Easy, Normal and Hard thresholds in that order, giving 0,
        // 1 or 2, and 3 when it is above all of them.
        if (currentDifficulty <= RemoteCfg.GetFloat(RemoteCfg.Key.Level_Easy_DifficultyValue))
            ret = 0;
        else
        if (currentDifficulty <= RemoteCfg.GetFloat(RemoteCfg.Key.Level_Normal_DifficultyValue))
            ret = 1;
        else
        if (currentDifficulty <= RemoteCfg.GetFloat(RemoteCfg.Key.Level_Hard_DifficultyValue))
            ret = 2;
        else
            ret = 3;

        return ret;
    }

    /// <summary>
    /// Chooses the next stage and difficulty and sets the spawnCount windows that Spawn checks. It
    /// has to run before any Spawn that follows a ResetGame, because ResetGame sets gameStageId to
    /// -1.
    /// </summary>
    public void PrepareStage(bool isDefault=false, bool newBackground=true)
    {
        boostObj.SetActive(false);
        

        if (GameController.c.isLevel)
        {
            // The first stage of a level (stageArrayId still -1) restarts the difficulty curve.
            difficultyId = GetDificultyId(stageArrayId == -1);
        }
        else
        {
            // Integer division steps the difficulty up every LevelInterval spawns: with an
            // interval of 20, spawn 45 gives 2. The result is capped at 3.
            difficultyId = spawnCount / RemoteCfg.GetInt(RemoteCfg.Key.LevelInterval);
            if (playCount == 10)
                difficultyId++;
            if (difficultyId > 3)
                difficultyId = 3;
        }

        if (GameController.c.isLevel)
        {
            stageArrayId++;
            // Going past the end of stageArray keeps the last stage and logs an error.
            if (stageArrayId > stageArray.Count-1)
            {
                stageArrayId = stageArray.Count-1;
                Debug.LogError("Invalid: "+stageArrayId.ToString());
            }
            gameStageId = stageArray[stageArrayId];
        }
        else
        if (isDefault)
        {
            gameStageId = 0;
        }
        else
        {
            if (newBackground && spawnCount > RemoteCfg.GetInt(RemoteCfg.Key.Block_Total))
            {
                SoundManager.instance.PlayCheckPoint();
            }
            // Picks a random stage. When the pick equals the previous stage it moves to the next
            // id, wrapping to 0, so the same stage never appears twice in a row.
            int _gameStageId = Random.Range(0, playCount < 10 ? GAME_CONFIG.config.Count - 1 : GAME_CONFIG.config.Count);
            if (_gameStageId == prevStageId)
            {
                _gameStageId++;
                if (_gameStageId >= GAME_CONFIG.config.Count)
                {
                    _gameStageId = 0;
                }
            }

            gameStageId = _gameStageId;
            prevStageId = _gameStageId;
        }

        if (GAME_CONFIG.config[gameStageId].type == GAME_STAGE.Relax)
        {
            relaxCount = Random.Range(0, 3);
        }
        if (GAME_CONFIG.config[gameStageId].type == GAME_STAGE.Timing)
        {
            if(RemoteCfg.GetBool(RemoteCfg.Key.NewDifficulty)){
                movingType = Random.Range(0, 4);
            }else{
                movingType = Random.Range(0, 2);
            }
        }

        // The stage starts with the next spawn. The last stage of an intro level runs twice as
        // long.
        stageTriggerStart = spawnCount + 1;
        if(this.isIntroStage() && stageArrayId==stageArray.Count-1){
            stageTriggerEnd = stageTriggerStart + GAME_CONFIG.config[gameStageId].length[difficultyId]*2;
        }else{
            stageTriggerEnd = stageTriggerStart + GAME_CONFIG.config[gameStageId].length[difficultyId];
        }

        // On a level's final stage, the end trigger is set to two spawns after the stage ends,
        // which replaces the estimate from StartNewLevel.
        if (GameController.c.isLevel && stageArrayId == stageArray.Count - 1)
        {
            endGameTrigger = stageTriggerEnd + 2;
        }

        // New combo or diamond windows only open after the earlier ones have closed and the first
        // pass through the pool is over. A combo opens one time in five; otherwise a diamond opens
        // one time in five, so 4 in 25 overall.
        if (spawnCount > comboTriggerEnd && spawnCount > diamondTriggerEnd && spawnCount > RemoteCfg.GetInt(RemoteCfg.Key.Block_Total))
        {
            if (Random.Range(0, 5) == 0)
            {
                comboTriggerStart = stageTriggerStart;
                comboTriggerEnd = comboTriggerStart + Random.Range(1, 5);
            }
            else
            if (Random.Range(0, 5) == 0)
            {
                diamondTriggerStart = stageTriggerStart;
                diamondTriggerEnd = diamondTriggerStart + Random.Range(2, 5);
            }
        }

        // A background switch resets stageCount to 0; otherwise the stage is counted.
        if (spawnCount > RemoteCfg.GetInt(RemoteCfg.Key.Block_Total) && newBackground)
        {
            SwitchBackGround(0.3f);
        }
        else
            stageCount++;
    }



    public GAME_STAGE GetCurrentStageType()
    {
        return GAME_CONFIG.config[gameStageId].type;
    }

    /// <summary>
    /// Highest y among pooled blocks; the result is 0 when every block sits below zero.
    /// </summary>
    public float getMaxPosition()
    {
        float max=0;
        for(int i=0;i<blockList.Count;i++){
            if(max < blockList[i].transform.position.y)
                max=blockList[i].transform.position.y;
        }
        return max;
    }

    public void gameStart()
    {
        // A replay resumes from savedMusicTime, while a first start seeks to the song offset.
        if(GameController.c.replayCount>0){
            PlayMusic(true);
        }else{           
            PlayMusic();
        }
        // Removes the block that was placed first from the queue.
        if(blockQueue.Count>0) blockQueue.Dequeue();
        
    }

    public void PlayMusic(bool isContinue=false)
    {
        float time;

        if (isContinue)
        {
            time=savedMusicTime;
        }
        else
        {
            // FixLatency shifts the start position; GetMusicTime subtracts the same value back
            // out.
            time = delayTime + RemoteCfg.GetFloat(RemoteCfg.Key.FixLatency);
        }
        // A negative start cannot be seeked, so playback starts at 0 after waiting that many
        // seconds: a delay of 0.2 with a latency of -0.5 waits 0.3 seconds.
        if (time < 0.0)
        {
            SuperpoweredSDK.instance.SetPosition(0.0f, false);
            StartCoroutine(PlayMusicDelay(-time, isContinue));
        }else
        {
            SuperpoweredSDK.instance.SetPosition(time, false);
            SuperpoweredSDK.instance.SmoothPlay(isContinue ? 2.0f : 1, 1.0f);
        }
        if(BGManager.instance!=null){
            BGManager.instance.CrowdEffect();
        }
    }

    public IEnumerator PlayMusicDelay(float delayTime, bool isContinue = false)
    {
        yield return new WaitForSeconds(delayTime);
        SuperpoweredSDK.instance.SmoothPlay(isContinue ? 2.0f : 1, 1.0f);
    }

    public float GetMusicTime()
    {
        float currentMusicTime = SuperpoweredSDK.instance.GetPosition() - RemoteCfg.GetFloat(RemoteCfg.Key.FixLatency);
        return currentMusicTime;
    }

    public void gamePrepare() { gamePrepare(true); }

    /// <summary>
    /// Resets the run. Level mode builds a new stage list first, then the spawn counter and
    /// background are reset and the pool is laid out again through ResetGame.
    /// </summary>
    public void gamePrepare(bool resetBG=true)
    {        
        if (GameController.c.isLevel)
        {
            StartNewLevel();
        }
        else
        {
            UIController.ui.levelUI.SetEndless();
        }

        playCount = PlayerPrefs.GetInt("PlayCount",0);
        // -1 makes the first Spawn inside ResetGame produce count 0.
        spawnCount = -1;

        // The best score and the banner flag are only reloaded while no game is running.
        if (!GameController.c.game)
        {
            bestScore =  CoreData.GetBestScore(song.path);
            showedHighScore = bestScore == 0;

        }
        if(resetBG)
            currentBg = GetRandomColorIndex();
        ResetGame();
    }

    /// <summary>
    /// Revives the player. Subtracting Block_Total + 1 before ResetGame respawns the
    /// Block_Total-block pool leaves spawnCount one below its earlier value.
    /// </summary>
    public void gameContinue()
    {
        spawnCount -= (RemoteCfg.GetInt(RemoteCfg.Key.Block_Total)+1);
        Ball.b.hitCount-=2;

        if (GameController.c.isLevel)
        {
            // In level mode the current stage is replaced with stage 0, and endGameTrigger shifts
            // by the difference in length. Stepping stageArrayId back makes PrepareStage's
            // increment land on that same entry again.
            endGameTrigger += GAME_CONFIG.config[0].length[difficultyId] - GAME_CONFIG.config[stageArray[stageArrayId]].length[difficultyId];       
            stageArray[stageArrayId] = 0;
            stageArrayId--;
        }
        ResetGame();
    }

    public void gameOver()
    {        
        Ball.b.ph.customVelocity = 0;
        Ball.b.gameObject.SetActive(false);
        SuperpoweredSDK.instance.SmoothPause(0.1f, true);
    }

    public void onGame()
    {
    }

    public void offGame()
    {
    }

    /// <summary>
    /// Puts the track back at its start: it clears positions and triggers, shows the current
    /// background, prepares the default stage, spawns every pooled block in order, and moves the
    /// ball and camera onto block 0.
    /// </summary>
    public void ResetGame()
    {
        blockQueue.Clear();
        // Invalid until PrepareStage below assigns a stage; Spawn indexes the config with this
        // value.
        gameStageId = -1;
        axisX = 0;
        currentBlockSize = RemoteCfg.GetFloat(RemoteCfg.Key.Block_MaxSize);
        extraPositionY = 0;
        maxPosition=Vector3.zero;
        comboTriggerEnd = comboTriggerStart = -1;
        diamondTriggerEnd = diamondTriggerStart = -1;
        boostObj.SetActive(false);

        foreach(TextMesh scoreEffect in Ball.b.scoreEffectList)
            scoreEffect.gameObject.SetActive(false);

        // Stopping a running transition midway also clears the flag, which the coroutine would
        // otherwise clear.
        if (bgCoroutine != null)
        {
            StopCoroutine(bgCoroutine);
            onTransition = false;
        }
        for (int i = 0; i < bgsIm.Length; i++)
        {
            bgsIm[i].transform.gameObject.SetActive(false); 
        }
        if(bgsIm.Length>currentBg)
            bgsIm[currentBg].transform.gameObject.SetActive(true);
        foreach (BackgroundBoost bb in Ball.b.listBoostLine)
        {
            bb.SetColor(colorSet[currentBg].blockBody);   
        }
        
        // Passing true gives stage 0 in endless mode; newBackground false avoids a background
        // switch and counts the stage.
        PrepareStage(true, false);
        for (int i=0;i<blockList.Count;i++){
            Spawn(blockList[i]); 
        }                
        // Needs at least four pooled blocks.
        MoveSecondBlock();
        Ball.b.transform.position = blockList[0].transform.position;  
        Vector3 cameraPosition =followCamera.transform.position;
        // The camera sits one unit below and one unit behind the ball, centred on axisX.
        cameraPosition.y = Ball.b.transform.position.y - 1;
        cameraPosition.z = Ball.b.transform.position.z - 1;
        cameraPosition.x = axisX;
        followCamera.transform.position = cameraPosition;
        if (BGManager.instance != null)
        {
            BGManager.instance.UpdateSkin(currentBg, 0);
        }
    }

    /// <summary>
    /// Matches pooled blocks by name and falls back to block 0 when the name is null or matches
    /// nothing.
    /// </summary>
    public Block GetBlockByName(string name)
    {        
        Block ret=blockList[0];
        if(name!=null){
            for(int i=0;i<blockList.Count;i++){
                if (name == blockList[i].name)
                {
                    ret = blockList[i];
                    break;
                }
            }            
        }        
        return ret;
    }

    /// <summary>
    /// Plays the effects for the ball landing on bl and flips the global switching sign that later
    /// Switching blocks use to choose a side.
    /// </summary>
    public void Hit(Block bl,bool isTouchCombo)
    {        
        // The sink effect only plays when the block is 10 units wide or less.
        if(bl.sq.transform.localScale.x <= 10)
            bl.SinkEffect();
        if (bl.clylinderSub.activeSelf)
            bl.springAnimator.Play();
        if (bl.lineBreak.gameObject.activeSelf && bl.lineBreak.isHiding)
        {
            bl.lineBreak.Hide();                    
        }
        
        Block.switchingSignGlobal *= -1;       
        for (int i = 0; i < blockList.Count; i++)
            {
                // Blocks still marked for switching are reactivated, with a fly-in when the landed
                // block is on the axis, and those off the axis switch sides.
                if (blockList[i].switchingFlag.activeSelf)
                {
                    if(!blockList[i].gameObject.activeSelf){
                        blockList[i].gameObject.SetActive(true);
                        if (Mathf.Approximately(bl.transform.position.x, axisX)) {
                            blockList[i].FlyEffect();
                        }
                    }
                    if (!Mathf.Approximately(blockList[i].transform.position.x, axisX))
                    {
                        blockList[i].Switching(true);
                    }
                }
            }

        

        // The combo burst plays when the combo was touched or the block is wider than 2, provided
        // its ring is showing.
        if(isTouchCombo || bl.sq.transform.localScale.x > 2)
            if (bl.combo.activeSelf)
            {                
                StartCoroutine(ComboEffect(bl,0.5f));
            }
        bl.ps.gameObject.SetActive(true);     
        // Gravity modifier 2/|g|: with g = -9.81 this is about 0.204.
        brustGravityModifier.constant = ((2.0f / Mathf.Abs(Physics.gravity.y)));
        bl.psMain.gravityModifier = brustGravityModifier;        
        bl.ps.Clear();                  
        bl.ps.Stop();
        bl.ps.Play();   

        if (bl.isNoneStop)
        {
            // Sinking starts half a beat after landing, scaled by the ball's time scale: jumpTime
            // 0.5 at scale 1 gives 0.25 seconds.
            float delay = jumpTime * 0.5f/Ball.b.ph.timeScale;
            StartCoroutine(NoneStop(bl, delay));
            // Every non-NonStop block lower than the landed block sinks too.
            foreach (Block _bl in blockList)
            {                
                if (!_bl.isNoneStop)
                {
                    if (_bl.transform.position.y < bl.transform.position.y)
                    {
                        StartCoroutine(NoneStop(_bl, delay));
                    }                    
                }
            }
        }

    }

    /// <summary>
    /// Called with the name of a block the ball has passed; it moves that block to the top of the
    /// track.
    /// </summary>
    public void HitByColector(string name)
    {
        Block bl=GetBlockByName(name);
        Spawn(bl);
        bl.ps.Stop();
        bl.ps.gameObject.SetActive(false);

    }

    /// <summary>
    /// After the delay, moves the block down by 150 units per second for up to time seconds, and
    /// stops early once the block is no longer below the ball.
    /// </summary>
    IEnumerator NoneStop(Block bl, float delay, float time = 0.3f)
    {
        yield return new WaitForSeconds(delay);
        float timer = 0;
        while (timer < time) {
            timer += Time.deltaTime;
            if (bl.transform.position.y < Ball.b.transform.position.y)
            {
                bl.transform.position += Vector3.down * Time.deltaTime * 150f;
                yield return null;
            }
            else
            {
                break;
            }
        }
    }

    public void MoveSecondBlock()
    {
        // Block 1 is offset by 5 to a random side of the axis, while blocks 0, 2 and 3 are centred
        // on it.
        blockList[1].transform.position = blockList[1].transform.position.SetPositionX((Random.Range(0, 2) == 1 ? -1 : 1) * 5 + axisX);
        blockList[0].Moving(false, false);
        blockList[1].Moving(false, false);
        blockList[2].Moving(false, false);
        blockList[3].Moving(false, false);

        blockList[0].transform.position = blockList[0].transform.position.SetPositionX(axisX);
        blockList[2].transform.position = blockList[2].transform.position.SetPositionX(axisX);
        blockList[3].transform.position = blockList[3].transform.position.SetPositionX(axisX);
    }

    public void ResetBlockSize(float time=0.3f)
    {
        StartCoroutine(ResetBlockSizeIE(time));
    }

    /// <summary>
    /// Lerps every block's width and depth toward Block_MaxSize each frame. The lerp parameter
    /// reaches 1 on the last frame, so the blocks end exactly at the target size.
    /// </summary>
    IEnumerator ResetBlockSizeIE(float time)
    {
        Vector3 destination = blockList[0].sq.transform.localScale.SetPositionXZ_Ratio(RemoteCfg.GetFloat(RemoteCfg.Key.Block_MaxSize), RemoteCfg.GetFloat(RemoteCfg.Key.Block_MaxSize));
        if (time > 0)
        {
            float timer = 0;
            while (timer < time)
            {
                timer += Time.deltaTime;
                foreach (Block _bl in blockList)
                {
                    _bl.sq.transform.localScale = Vector3.Lerp(_bl.sq.transform.localScale, destination, timer / time);
                }
                yield return null;
            }
        }
        else
        {
            foreach (Block _bl in blockList)
            {
                _bl.sq.transform.localScale = destination;
            }
        }
        currentBlockSize = RemoteCfg.GetFloat(RemoteCfg.Key.Block_MaxSize);
    }

    /// <summary>
    /// Starts a colour change: resets the stage count, raises the base score and picks a colour
    /// different from the current one, stepping to the next index and wrapping when the pick
    /// repeats.
    /// </summary>
    public void SwitchBackGround(float time=0.3f)
    {
        stageCount = 0;
        GameController.c.IncreaseBaseScore();
        onTransition = true;
        int random = GetRandomColorIndex();
        if (random == currentBg)
        {
            random++;
            if (random == colorSet.Length)
            {
                random = 0;
            }
        }
        bgCoroutine = StartCoroutine(BackgroundTransition(currentBg, random,time));
    }

    /// <summary>
    /// Draws without repeats: with three colours, every index comes out once before the list
    /// refills.
    /// </summary>
    private int GetRandomColorIndex()
    {
        if (alreadySelected.Count == 0)
        {
            for (int i = 0; i < colorSet.Length; i++)
            {
                alreadySelected.Add(i);
            }
        }

        int random = Random.Range(0, (alreadySelected.Count));
        int bgIndex = alreadySelected[random];
        alreadySelected.RemoveAt(random);
        return bgIndex;
    }

    /// <summary>
    /// Sets currentBg at once so that later spawns use the new colours. The old and new images
    /// cross-fade over time seconds, and after that the old image is hidden and the boost lines are
    /// recoloured.
    /// </summary>
    IEnumerator BackgroundTransition(int current, int next, float time)
    {
        currentBg = next;
        if (BGManager.instance != null)
        {
            BGManager.instance.UpdateSkin(currentBg, time);
        }

        if (bgsIm.Length > current && bgsIm.Length>next)
        {
            bgsIm[next].transform.gameObject.SetActive(true);
            bgsIm[current].CrossFadeAlpha(0.0f, time, false);
            bgsIm[next].canvasRenderer.SetAlpha(0.0f);
            bgsIm[next].CrossFadeAlpha(1.0f, time, false);
        }
        
        for (int i = 0; i < blockList.Count; i++)
        {
            blockList[i].SetColor(colorSet[currentBg]);
            if (blockList[i].cone != null)
            {                
                blockList[i].cone.SetActive(true);
            }
        }
        
        yield return new WaitForSeconds(time);
        if (bgsIm.Length > current)
        {
            bgsIm[current].transform.gameObject.SetActive(false);
        }
        onTransition = false;

        foreach (BackgroundBoost bb in Ball.b.listBoostLine)
        {
            bb.SetColor(colorSet[currentBg].blockBody);            
        }
    }
    /// <summary>
    /// Grows the combo ring from 0.035 to 0.35 while raising it from 2.2 to 22, as height is
    /// (scale/0.035)·2.2, and fades its alpha from 50/255 to 0. The step per frame comes from the
    /// deltaTime at the start, so at 60 fps with timer 0.5 it lasts about 30 frames.
    /// </summary>
    IEnumerator ComboEffect(Block bl,float timer)
    {
        Color comboColor = bl.comboMa.GetColor("_TintColor");
		comboColor.a=50.0f/255.0f;
        bl.comboMa.SetColor("_TintColor", comboColor);
        
        if(timer>0){
        float t = 0.0f;
        var a=Time.deltaTime/ timer;
        while (t < 1.0f)
        {             
            t += a;
            float scale = Mathf.Lerp(0.035f, 0.35f, t);
            bl.combo.transform.SetScale(scale);
            Vector3 pos=new Vector3(0,(scale/0.035f)*2.2f,0);
            bl.combo.transform.SetLocalPosition(pos);
              
            comboColor.a = Mathf.Lerp(50.0f, 0, t) / 255.0f;
            bl.comboMa.SetColor("_TintColor", comboColor);
            yield return null;
        }
        }
        bl.combo.SetActive(false);
    }

    public void StartNewLevel()
    {
        stageCount =0;
        Ball.b.hitCount = 0;
        int gameRule = CoreData.GetGameRuleLevel();
        // Stage count grows with the rule level and is capped at Level_MaxLength: rule 3, step 0.5
        // and start length 4 give (int)1.5 + 4 = 5.
        maxStage = (int)(gameRule * RemoteCfg.GetFloat(RemoteCfg.Key.Level_LengthStep)) + RemoteCfg.GetInt(RemoteCfg.Key.Level_StartLength);
        if(maxStage>RemoteCfg.GetInt(RemoteCfg.Key.Level_MaxLength)){
            maxStage=RemoteCfg.GetInt(RemoteCfg.Key.Level_MaxLength);
        }
        stageArray.Clear();
        prevStageId = 0;
        stageArrayId = -1;
        stageArray.Add(0);
        // Intro levels hold stage 0 plus the stage whose index is the game level.
        if(this.isIntroStage()){
            stageArray.Add(CoreData.GetGameLevel());
        }else{
            // Fills maxStage - 1 random stages and never repeats the previous id, stepping forward
            // and wrapping to 0.
            for (int i = 1; i < maxStage; i++)
            {
                int rand = Random.Range(0, GAME_CONFIG.config.Count);
                if (rand == prevStageId)
                {
                    rand++;
                    if (rand >= GAME_CONFIG.config.Count)
                    {
                        rand = 0;
                    }
                }
                prevStageId = rand;
                stageArray.Add(rand);
            }
        }
        

        // The trigger starts at -1 and adds each stage's length plus 3, so it estimates the last
        // spawn of the level. The second stage of an intro level counts double.
        endGameTrigger = -1;

        for (int i = 0; i < stageArray.Count; i++)
        {
            int _gameStageId = stageArray[i];
            // Calling this per stage walks the difficulty curve; PrepareStage restarts it when the
            // first stage begins.
            difficultyId = GetDificultyId(i==0);
            if(this.isIntroStage() && i==1){
                endGameTrigger += GAME_CONFIG.config[_gameStageId].length[difficultyId]*2 + 3;
            }else{
                endGameTrigger += GAME_CONFIG.config[_gameStageId].length[difficultyId] + 3;
            }
            
        }
        UIController.ui.levelUI.SetUI();
    }

    /// <summary>
    /// True when the new-rule flag is set and the game level is below the number of stage configs.
    /// </summary>
    private bool isIntroStage(){
        return RemoteCfg.GetBool(RemoteCfg.Key.Phases_NewRule) && CoreData.GetGameLevel() < GAME_CONFIG.config.Count;
    }
}
