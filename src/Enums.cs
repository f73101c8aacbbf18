public enum GAME_STAGE { Normal, Stretch, Timing, NonStop, Aiming, Relax, HyperJump, Switching }

public enum JUMP_TYPE { NORMAL, HYPER, DROP }

public enum SONGTYPE { OPEN, LOCK }

public enum SONG_PLAY_COST { RewardVideo }

public enum Income_Type { NONE }

public enum AchievementStatus { LOCKED, COMPLETED, RECEIVED }

// Each type's status is saved under AchievementObj.PRE_STATUS + the type's name.
public enum ACHIEVEMENT_TYPE { PERFECT_COUNT, REVIVE, RETRY, DIAMONDS }
