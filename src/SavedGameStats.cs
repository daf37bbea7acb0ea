/*
 * Holds the progress that outlives a session: flags for unlocked units, stations, research,
 * bonuses and prompts, plus play time, experience and an achievement list. SaveMaster writes it
 * with XmlSerializer to gamestats.xml and reads it back. With no file it starts from a new
 * instance, so every flag is false and every number 0.
 */
using System.Collections.Generic;

/// <summary>
/// The serializable snapshot of GameStats that SaveMaster writes and reads, field for field.
/// </summary>
[System.Serializable]
public class SavedGameStats
{
	public bool cloudPopUpShown;
	public bool unlockCloudSaveReward;
	public float totalPlayTime;
	public int currentXP;

	public bool unitAfterThoughtUnlocked;
	public bool unitCourageUnlocked;
	public bool unitHarbingerUnlocked;
	public bool unitOverSeerUnlocked;
	public bool unitSiegeUnlocked;
	public bool unitMarineCloneUnlocked;
	public bool unitTrademarkUnlocked;

	public bool stationAvallonUnlocked;
	public bool stationHarvesterStationUnlocked;
	public bool stationTeleportHubUnlocked;
	public bool stationFirstContactUnlocked;
	public bool stationBastionUnlocked;
	public bool stationRampartUnlocked;

	public bool researchTreeHomingUnlocked;
	public bool researchTreeRapidFireUnlocked;
	public bool researchTreeAreaOfEffectUnlocked;
	public bool researchTreeAdvancedTurretsUnlocked;
	public bool researchTreeAdvancedTurrets2Unlocked;

	public bool unitBonus1Unlocked;
	public bool unitBonus2Unlocked;
	public bool cashBonus1Unlocked;
	public bool upgradeBonus1Unlocked;

	/// <summary>
	/// This field has no initializer, so a new snapshot has null here.
	/// </summary>
	public List<string> achievementsUnlockedList;
	public bool userAutoGameServicesLoginIterated;
	public bool userAskedToReviewGame1Time;
}
