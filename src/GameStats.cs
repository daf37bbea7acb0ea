/*
 * Keeps one persistent record of player progress that survives scene loads: play time, XP, unlock
 * flags for units, stations, research trees and bonuses, achievement names, and a few one-time
 * prompt flags. Loading happens in Awake: SaveMaster is asked to load, then every field is copied
 * out of savedGameStats. Saving runs the other way: SaveFunction copies the live fields into a
 * fresh SavedGameStats, and SaveMaster.SaveGameStats is called after it. The UnlockableItem enum
 * lets callers set or query any one unlock flag through UnlockPermanentItem and
 * CheckPermanentItemUnlocked. Those changes live only in memory until SaveDataToDisk runs or the
 * application quits.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Other code reaches this class through the static instance field. As a MonoBehaviour it needs a
/// GameObject in a scene for Awake to run and set that field.
/// </summary>
public class GameStats : MonoBehaviour
{
    //total play time between sessions

    //shared game stats between levels
    public static GameStats instance;
    /// <summary>
    /// Snapshot exchanged with SaveMaster. SaveFunction replaces it as a whole, and LoadData reads
    /// from it right after SaveMaster.instance.LoadGameStats returns.
    /// </summary>
    public SavedGameStats savedGameStats;

    /// <summary>
    /// Unlike the fields below, this one is not copied by SaveFunction or LoadData, so it does not
    /// travel through savedGameStats. HideInInspector only hides it in the editor; it stays public.
    /// </summary>
    [HideInInspector]
    public bool linuxResolutionChangeMade;

    public bool cloudPopUpShown;
    /// <summary>
    /// Seconds of play summed across sessions. It grows only in OnApplicationQuit, which adds the
    /// current session's length to the loaded total.
    /// </summary>
    public float totalPlayTime;
    public bool unlockCloudSaveReward;//unlock an achievement when the user has changed the local save from the cloud save on boot screen


    /// <summary>
    /// Copied to and from savedGameStats like the unlock flags. Nothing in this class changes it
    /// otherwise.
    /// </summary>
    public int currentXP;



    //unlockable items

    //unlockable items are unlocked either by direct purchase, or made available through other unlocks like campaign progress

    //skirmish unlockable items


    public bool unitAfterThoughtUnlocked;
    /// <summary>
    /// Each unlock flag pairs with the UnlockableItem member of the same name in PascalCase. All of
    /// them start false and are overwritten by LoadData during Awake, so values set in the
    /// inspector are replaced by the loaded ones.
    /// </summary>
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

    public bool unitBonus1Unlocked;//addresses balance of turning off upgrades
    public bool unitBonus2Unlocked;//addresses balance of turning off upgrades

    public bool cashBonus1Unlocked;//addresses balance of turning off upgrades

    public bool upgradeBonus1Unlocked;//addresses balance of turning off upgrades

    //achievements

    public List<string> achievementsUnlockedList;

    /// <summary>
    /// Both prompt flags are persisted through savedGameStats in the same way as the unlock flags,
    /// so they carry from one session to the next.
    /// </summary>
    public bool userAutoGameServicesLoginIterated;

    public bool userAskedToReviewGame1Time;

    /// <summary>
    /// The first instance to wake becomes the shared instance and is kept across scene loads. A
    /// later copy whose instance differs has its GameObject destroyed.
    /// </summary>
    private void Awake()
    {
        //stop double up
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        //initialize
        achievementsUnlockedList = new List<string>();
        // The empty list is assigned before LoadData because LoadData only replaces it when the
        // saved list is non-null. For example, if savedGameStats.achievementsUnlockedList is null,
        // the live list stays this empty one with Count 0 rather than becoming null.
        LoadData();
    }

    /// <summary>
    /// Builds a new snapshot instead of editing the existing one, then swaps it in at the end. It
    /// writes nothing to disk by itself; SaveMaster does that.
    /// </summary>
    public void SaveFunction()
    {
        SavedGameStats save = new SavedGameStats();

        save.cloudPopUpShown = cloudPopUpShown;
        save.unlockCloudSaveReward = unlockCloudSaveReward;
        save.totalPlayTime = totalPlayTime;
        save.currentXP = currentXP;
        save.unitAfterThoughtUnlocked = unitAfterThoughtUnlocked;
        save.unitCourageUnlocked = unitCourageUnlocked;
        save.unitHarbingerUnlocked = unitHarbingerUnlocked;
        save.unitOverSeerUnlocked = unitOverSeerUnlocked;
        save.unitSiegeUnlocked = unitSiegeUnlocked;
        save.unitMarineCloneUnlocked = unitMarineCloneUnlocked;
        save.unitTrademarkUnlocked = unitTrademarkUnlocked;

        save.stationAvallonUnlocked = stationAvallonUnlocked;
        save.stationHarvesterStationUnlocked = stationHarvesterStationUnlocked;
        save.stationTeleportHubUnlocked = stationTeleportHubUnlocked;
        save.stationFirstContactUnlocked = stationFirstContactUnlocked;
        save.stationBastionUnlocked = stationBastionUnlocked;
        save.stationRampartUnlocked = stationRampartUnlocked;

        save.researchTreeHomingUnlocked = researchTreeHomingUnlocked;
        save.researchTreeRapidFireUnlocked = researchTreeRapidFireUnlocked;
        save.researchTreeAreaOfEffectUnlocked = researchTreeAreaOfEffectUnlocked;
        save.researchTreeAdvancedTurretsUnlocked = researchTreeAdvancedTurretsUnlocked;
        save.researchTreeAdvancedTurrets2Unlocked = researchTreeAdvancedTurrets2Unlocked;

        save.unitBonus1Unlocked = unitBonus1Unlocked;
        save.unitBonus2Unlocked = unitBonus2Unlocked;

        save.cashBonus1Unlocked = cashBonus1Unlocked;

        save.upgradeBonus1Unlocked = upgradeBonus1Unlocked;

        // List<T> is a reference type, so the snapshot holds the same list object as the live
        // field. Achievements added after this call also appear in savedGameStats until the next
        // SaveFunction. In LoadData the loaded list likewise becomes the live list.
        save.achievementsUnlockedList = achievementsUnlockedList;
        save.userAutoGameServicesLoginIterated = userAutoGameServicesLoginIterated;
        save.userAskedToReviewGame1Time = userAskedToReviewGame1Time;

        // Assigning only after every field is set means savedGameStats never holds a half-filled
        // snapshot.
        savedGameStats = save;
    }

    public void SaveDataToDisk()
    {
        // SaveFunction runs first so savedGameStats holds the current field values by the time
        // SaveMaster.SaveGameStats is called.
        SaveFunction();

        // Unlike OnApplicationQuit, there is no null check on SaveMaster.instance here, so a
        // SaveMaster must exist when this is called.
        SaveMaster.instance.SaveGameStats();
    }

    //local load, doesn't require the master load to be finished
    public void LoadData()
    {
        // LoadData is called from Awake, so SaveMaster.instance has to exist by then. The copy
        // that follows reads savedGameStats as it stands after this call. It covers the same set
        // of fields that SaveFunction writes.
        SaveMaster.instance.LoadGameStats();

        cloudPopUpShown = savedGameStats.cloudPopUpShown;
        unlockCloudSaveReward = savedGameStats.unlockCloudSaveReward;
        totalPlayTime = savedGameStats.totalPlayTime;
        currentXP = savedGameStats.currentXP;
        unitAfterThoughtUnlocked = savedGameStats.unitAfterThoughtUnlocked;
        unitCourageUnlocked = savedGameStats.unitCourageUnlocked;
        unitHarbingerUnlocked = savedGameStats.unitHarbingerUnlocked;
        unitOverSeerUnlocked = savedGameStats.unitOverSeerUnlocked;
        unitSiegeUnlocked = savedGameStats.unitSiegeUnlocked;
        unitMarineCloneUnlocked = savedGameStats.unitMarineCloneUnlocked;
        unitTrademarkUnlocked = savedGameStats.unitTrademarkUnlocked;

        stationAvallonUnlocked = savedGameStats.stationAvallonUnlocked;
        stationHarvesterStationUnlocked = savedGameStats.stationHarvesterStationUnlocked;
        stationTeleportHubUnlocked = savedGameStats.stationTeleportHubUnlocked;
        stationFirstContactUnlocked = savedGameStats.stationFirstContactUnlocked;
        stationBastionUnlocked = savedGameStats.stationBastionUnlocked;
        stationRampartUnlocked = savedGameStats.stationRampartUnlocked;

        researchTreeHomingUnlocked = savedGameStats.researchTreeHomingUnlocked;
        researchTreeRapidFireUnlocked = savedGameStats.researchTreeRapidFireUnlocked;
        researchTreeAreaOfEffectUnlocked = savedGameStats.researchTreeAreaOfEffectUnlocked;
        researchTreeAdvancedTurretsUnlocked = savedGameStats.researchTreeAdvancedTurretsUnlocked;
        researchTreeAdvancedTurrets2Unlocked = savedGameStats.researchTreeAdvancedTurrets2Unlocked;

        unitBonus1Unlocked = savedGameStats.unitBonus1Unlocked;
        unitBonus2Unlocked = savedGameStats.unitBonus2Unlocked;

        cashBonus1Unlocked = savedGameStats.cashBonus1Unlocked;

        upgradeBonus1Unlocked = savedGameStats.upgradeBonus1Unlocked;
        // Only a non-null saved list replaces the live one. Otherwise the list set in Awake is
        // kept.
        if(savedGameStats.achievementsUnlockedList != null)
        {
            achievementsUnlockedList = savedGameStats.achievementsUnlockedList;
        }
        userAutoGameServicesLoginIterated = savedGameStats.userAutoGameServicesLoginIterated;
        userAskedToReviewGame1Time = savedGameStats.userAskedToReviewGame1Time;
    }

    private void OnApplicationQuit()
    {
        // Time.realtimeSinceStartup counts seconds since the application started and ignores
        // timeScale. For example, a loaded total of 3600 plus a 600-second session gives 4200.
        // SaveDataToDisk does not add it, so mid-session saves store the total as loaded at
        // startup.
        totalPlayTime += Time.realtimeSinceStartup;

        // The snapshot is refreshed after the play-time addition so the new total is included in
        // it.
        SaveFunction();

        //game stats gets saved by the save master along with other files
        if (SaveMaster.instance != null)
        {
            // When no SaveMaster remains at quit, the write is skipped, but the in-memory snapshot
            // from SaveFunction is still made.
            SaveMaster.instance.SaveGameStats();
        }
    }

    /// <summary>
    /// There are 22 members, one per unlock flag, listed in a different order from the fields. With
    /// no explicit values they are numbered 0 to 21 by position, so inserting a member in the
    /// middle shifts every later value, while appending keeps existing values. A new unlockable
    /// needs a field, a member here, a branch in UnlockPermanentItem and in
    /// CheckPermanentItemUnlocked, and a line in SaveFunction and in LoadData.
    /// </summary>
    public enum UnlockableItem
    {
        UnitAfterThought, UnitCourage, UnitHarbinger, UnitOverSeer, StationAvallon, StationHarvesterStation, 
        StationTeleportHub, ResearchTreeHoming, ResearchTreeRapidFire, ResearchTreeAreaOfEffect, ResearchTreeAdvancedTurrets,
        UnitBonus1, UnitBonus2, CashBonus1, UpgradeBonus1, UnitSiege, UnitMarineClone, UnitTrademark,
        StationFirstContact, StationBastion, StationRampart, ResearchTreeAdvancedTurrets2 
    }

    /// <summary>
    /// Only ever sets a flag to true; nothing here sets one back to false, and unlocking twice has
    /// no further effect. A value outside the enum, such as one cast from 99, matches no branch and
    /// changes nothing. The change is not persisted until SaveDataToDisk or quit.
    /// </summary>
    public void UnlockPermanentItem(UnlockableItem unlockableItem)
    {
        if (unlockableItem == UnlockableItem.UnitAfterThought)
        {
            unitAfterThoughtUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.UnitCourage)
        {
            unitCourageUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.UnitHarbinger)
        {
            unitHarbingerUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.UnitOverSeer)
        {
            unitOverSeerUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.StationAvallon)
        {
            stationAvallonUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.StationHarvesterStation)
        {
            stationHarvesterStationUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.StationTeleportHub)
        {
            stationTeleportHubUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.ResearchTreeHoming)
        {
            researchTreeHomingUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.ResearchTreeRapidFire)
        {
            researchTreeRapidFireUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.ResearchTreeAreaOfEffect)
        {
            researchTreeAreaOfEffectUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.ResearchTreeAdvancedTurrets)
        {
            researchTreeAdvancedTurretsUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.UnitBonus1)
        {
            unitBonus1Unlocked = true;
        }
        else if (unlockableItem == UnlockableItem.UnitBonus2)
        {
            unitBonus2Unlocked = true;
        }
        else if (unlockableItem == UnlockableItem.CashBonus1)
        {
            cashBonus1Unlocked = true;
        }
        else if (unlockableItem == UnlockableItem.UpgradeBonus1)
        {
            upgradeBonus1Unlocked = true;
        }
        else if (unlockableItem == UnlockableItem.UnitSiege)
        {
            unitSiegeUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.UnitMarineClone)
        {
            unitMarineCloneUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.UnitTrademark)
        {
            unitTrademarkUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.StationFirstContact)
        {
            stationFirstContactUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.StationBastion)
        {
            stationBastionUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.StationRampart)
        {
            stationRampartUnlocked = true;
        }
        else if (unlockableItem == UnlockableItem.ResearchTreeAdvancedTurrets2)
        {
            researchTreeAdvancedTurrets2Unlocked = true;
        }
    }

    /// <summary>
    /// Returns the flag paired with the given member.
    /// </summary>
    public bool CheckPermanentItemUnlocked(UnlockableItem unlockableItem)
    {
        // Stays false when the member's flag is false or when the value matches no branch, so an
        // undefined enum value reads as locked.
        bool unlocked = false;

        if (unlockableItem == UnlockableItem.UnitAfterThought)
        {
            if(unitAfterThoughtUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.UnitCourage)
        {
            if (unitCourageUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.UnitHarbinger)
        {
            if (unitHarbingerUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.UnitOverSeer)
        {
            if (unitOverSeerUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.StationAvallon)
        {
            if (stationAvallonUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.StationHarvesterStation)
        {
            if (stationHarvesterStationUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.StationTeleportHub)
        {
            if (stationTeleportHubUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.ResearchTreeHoming)
        {
            if (researchTreeHomingUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.ResearchTreeRapidFire)
        {
            if (researchTreeRapidFireUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.ResearchTreeAreaOfEffect)
        {
            if (researchTreeAreaOfEffectUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.ResearchTreeAdvancedTurrets)
        {
            if (researchTreeAdvancedTurretsUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.UnitBonus1)
        {
            if (unitBonus1Unlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.UnitBonus2)
        {
            if (unitBonus2Unlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.CashBonus1)
        {
            if (cashBonus1Unlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.UpgradeBonus1)
        {
            if (upgradeBonus1Unlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.UnitSiege)
        {
            if (unitSiegeUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.UnitMarineClone)
        {
            if (unitMarineCloneUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.UnitTrademark)
        {
            if (unitTrademarkUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.StationFirstContact)
        {
            if (stationFirstContactUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.StationBastion)
        {
            if (stationBastionUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.StationRampart)
        {
            if (stationRampartUnlocked)
            {
                unlocked = true;
            }
        }
        else if (unlockableItem == UnlockableItem.ResearchTreeAdvancedTurrets2)
        {
            if (researchTreeAdvancedTurrets2Unlocked)
            {
                unlocked = true;
            }
        }

        // Reading a flag here has no side effects and does not touch savedGameStats, so it
        // reflects unsaved unlocks made in this session.
        return unlocked;
    }
}
