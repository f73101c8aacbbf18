public class AchievementObj
{
    // Prefix of the pref key that holds an achievement's status (an int of AchievementStatus).
    public const string PRE_STATUS = "achievement_status_";

    public ACHIEVEMENT_TYPE type;
    public AchievementStatus status;
}
