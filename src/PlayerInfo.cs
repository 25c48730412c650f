/*
 * Holds the saved player profile: scores, counters, ship and settings flags, loot state and the
 * achievement list. There are two ways to build one. The parameterless constructor gives an empty
 * object for the JSON reader in PresistenceHelper to fill. The audio-flag constructor gives a new
 * player with starting values and the standard achievements. CreateAchievements is the one place
 * that defines the achievement set, grouping thresholds by AchievementType so that progress
 * counters can be matched against them.
 */
using System;
using System.Collections.Generic;

public class PlayerInfo{
    /// <summary>
    /// Leaves every counter at zero and Achievements null. Json.NET uses this public parameterless
    /// constructor when it reads a save, then fills the properties from the stored JSON.
    /// </summary>
    public PlayerInfo(){

    }
    /// <summary>
    /// Builds the starting profile for a new player: 10 power-ups, level 5, audio as given, and a
    /// fresh achievement list.
    /// </summary>
    public PlayerInfo(bool isAudioOn){

        this.IsAudioOn = isAudioOn;
        PowerUpsAvailable = 10;
        CurrentLevel = 5;

        CreateAchievements();
    }
    public int HighScore { get; set; }
    public int ResearcherCount { get; set; }
    public bool IsAudioOn { get; set; }
    public int CurrentShip { get; set; }
    public float FarthestDistance { get; set; }
    public bool NoAds { get; set; }
    public int MaxAvailableShip { get; set; }
    public int PowerUpsAvailable { get; set; }
    public TimeSpan PlayTime {get;set;}
    public float TotalDistance { get;set; }
    public int TotalIce { get;set; }
    public int TotalResearchersPickup { get; set; }
    public int TotalAnimalsPickedup { get; set; }
    public int TotalWhalesFreed { get; set; }
    public bool HasRatedGame { get; set; }
    public int CurrentLevel { get; set; }
    
    public DateTime LootDay { get; set; }
    public int LootLevel { get; set; }
    public int CurrentLootCount { get; set; }
    public int LootBoxLevel { get; set; }
    
    /// <summary>
    /// Stays null until CreateAchievements runs or a save that contains the list is deserialized.
    /// </summary>
    public List<AchievementItem> Achievements { get; set; }

    /// <summary>
    /// Adds the "standard" achievemnt items for each areas
    /// </summary>
    public void CreateAchievements()
    {
        // Replaces any existing list, so calling this on a loaded profile discards any saved
        // achievement progress.
        Achievements = new List<AchievementItem>();
        //captains
        Achievements.Add(new AchievementItem()
        {
            Name = "new_captain", Id="ACHIEVEMENT_ID_NEW_CAPTAIN", AchievementType= AchievementType.Other
        });
        // Ice achievements escalate from 10 to 100000, with each threshold in TotalAmount; the
        // ranks are added lowest first.
        Achievements.Add(new AchievementItem()
        {
           Name = "seaman", Id="ACHIEVEMENT_ID_SEAMAN", TotalAmount=10, AchievementType= AchievementType.Ice
        });
        Achievements.Add(new AchievementItem()
        {
            Name = "petty_Officer", Id="ACHIEVEMENT_ID_PETTY_OFFICER", TotalAmount=200, AchievementType= AchievementType.Ice
        });
        Achievements.Add(new AchievementItem()
        {
            Name = "ensign", Id="ACHIEVEMENT_ID_ENSIGN", TotalAmount=1000, AchievementType= AchievementType.Ice
        });
        Achievements.Add(new AchievementItem()
        {
            Name = "lieutenant", Id="ACHIEVEMENT_ID_LIEUTENANT", TotalAmount=5000, AchievementType= AchievementType.Ice
        });
        Achievements.Add(new AchievementItem()
        {
            Name = "commander", Id="ACHIEVEMENT_ID_COMMANDER", TotalAmount=25000, AchievementType= AchievementType.Ice
        });
        Achievements.Add(new AchievementItem()
        {
            Name = "captain", Id="ACHIEVEMENT_ID_CAPTAIN", TotalAmount=50000, AchievementType= AchievementType.Ice
        });
        Achievements.Add(new AchievementItem()
        {
            Name = "admiral", Id="ACHIEVEMENT_ID_ADMIRAL", TotalAmount=100000, AchievementType= AchievementType.Ice
        });
        
        //researchers
        Achievements.Add(new AchievementItem()
        {
            Name = "shipyard_novice", Id="ACHIEVEMENT_ID_SHIPYARD_NOVICE", TotalAmount=500, AchievementType= AchievementType.Researcher
        });
        // Second of the three Researcher thresholds (500, 7500, 15000), kept in ascending order
        // like the other groups.
        Achievements.Add(new AchievementItem()
        {
           Name = "go_nuclear", Id="ACHIEVEMENT_ID_GO_NUCLEAR", TotalAmount=7500, AchievementType= AchievementType.Researcher
        });
        Achievements.Add(new AchievementItem()
        {
            Name="shipyard_pro", Id="ACHIEVEMENT_ID_SHIPYARD_PRO", TotalAmount=15000, AchievementType= AchievementType.Researcher
        });
        
        //animals
        Achievements.Add(new AchievementItem()
        {
            Name = "animal_lover", Id="ACHIEVEMENT_ID_ANIMAL_LOVER", TotalAmount=500, AchievementType= AchievementType.Animal
        });
        // Animal thresholds run 500, 2500 and 5000.
        Achievements.Add(new AchievementItem()
        {
           Name = "marine_biologist", Id="ACHIEVEMENT_ID_MARINE_BIOLOGIST", TotalAmount=2500, AchievementType= AchievementType.Animal
        });
        Achievements.Add(new AchievementItem()
        {
            Name = "zoologist", Id="ACHIEVEMENT_ID_ZOOLOGIST", TotalAmount=5000, AchievementType= AchievementType.Animal
        });
        
        //whales
        Achievements.Add(new AchievementItem()
        {
            Name = "Whale_Lover", Id="ACHIEVEMENT_ID_WHALE_LOVER", TotalAmount=50, AchievementType= AchievementType.Whale
        });
        // Whale thresholds run 50, 250 and 1000. These names use capitalised words, unlike most
        // others, so any lookup by Name must match their case exactly.
        Achievements.Add(new AchievementItem()
        {
           Name = "Cetologist", Id="ACHIEVEMENT_ID_CETOLOGIST", TotalAmount=250, AchievementType= AchievementType.Whale
        });
        Achievements.Add(new AchievementItem()
        {
            Name = "Sea_Humanitarian", Id="ACHIEVEMENT_ID_SEA_HUMANITARIAN", TotalAmount=1000, AchievementType= AchievementType.Whale
        });
    }
}
