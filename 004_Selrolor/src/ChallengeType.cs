// The challenges an achievement is reported for (SocialManager.ReportAchievement); the game names none yet
public enum ChallengeType
{
}
