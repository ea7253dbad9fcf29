using System;
using System.Collections.Generic;
using System.Reflection;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.HUD;
using UnityEngine;
using Xunit;

public class SquadTests
{
    private static T Inactive<T>(Action<T> setUp) where T : Component
    {
        var node = new GameObject(typeof(T).Name);
        node.SetActive(false);
        var component = node.AddComponent<T>();
        setUp(component);
        node.SetActive(true);
        return component;
    }

    private static GameObject Helicopter(string model, EnhancedNation nation, int generation)
    {
        var root = EngineLoop.MakePrefab(new GameObject(model));
        new GameObject("body").transform.SetParent(root.transform);
        var info = root.AddComponent<EnhancedHelicopterInfo>();
        (info.Nation, info.Generations, info.InfantryMaxAmount) = (nation, new List<int> {generation}, 8);
        return root;
    }

    // A generation 1 squad has 150 points: mi24 costs 100 (armament 2: 130), mi2 40 and mi8 60; ah1 is American, ka50 of generation 3.
    private static SquadConstructor Generation1Squad()
    {
        EngineLoop.Reset();
        Inactive<GameData>(data =>
        {
            data.priceArray = new[] {new GameData.HelicopterModificationPrice("mi24", 1, 100), new GameData.HelicopterModificationPrice("mi2", 1, 40),
                new GameData.HelicopterModificationPrice("mi8", 1, 60), new GameData.HelicopterModificationPrice("ah1", 1, 40),
                new GameData.HelicopterModificationPrice("mi24", 2, 130)};
            data.soldierPriceArray = new[] {0, 5, 8, 10};
            data.mapArray = new GameData.MapConditions[0];
        });
        Inactive<HelicopterLoader>(loader =>
        {
            var troops = typeof(HelicopterLoader).GetField("TroopPrefabs", BindingFlags.NonPublic | BindingFlags.Instance);
            troops.SetValue(loader, Array.CreateInstance(troops.FieldType.GetElementType(), 4));
        });
        var collection = ScriptableObject.CreateInstance<EnhancedHelicopterCollection>();
        collection.Helicopters = new[] {Helicopter("mi24", EnhancedNation.USSR, 1), Helicopter("mi2", EnhancedNation.USSR, 1),
            Helicopter("mi8", EnhancedNation.USSR, 1), Helicopter("ah1", EnhancedNation.USA, 1), Helicopter("ka50", EnhancedNation.USSR, 3)};
        HelicopterLoader.HelicopterCollection = collection;
        return new SquadConstructor(new SquadData(1, "test"), 1);
    }

    [Fact]
    public void ASquadIsBuiltWithinItsPointsFromOneNationAndGeneration()
    {
        var squad = Generation1Squad();
        Assert.True(squad.IsHelicopterPossible("mi24") && squad.IsHelicopterAffordable("mi24"));
        squad.LetsTryHelicopter("mi24");
        Assert.True(squad.AddHelicopterToSquad());
        Assert.Equal(100, squad.CurrentPoints);
        Assert.Equal(150, squad.MaxPoints);

        Assert.False(squad.IsHelicopterPossible("mi24"));
        Assert.False(squad.IsHelicopterPossible("ah1"));
        Assert.False(squad.IsHelicopterPossible("ka50"));
        Assert.False(squad.IsHelicopterAffordable("mi8"));
        squad.LetsTryHelicopter("mi8");
        Assert.False(squad.AddHelicopterToSquad());
        squad.LetsTryHelicopter("mi2");
        Assert.True(squad.AddHelicopterToSquad());
        Assert.Equal(140, squad.CurrentPoints);
        EngineLoop.Reset();
    }

    [Fact]
    public void SoldiersCostPointsAndMustFitTheSeats()
    {
        var squad = Generation1Squad();
        squad.LetsTryHelicopter("mi2");
        squad.AddHelicopterToSquad();
        Assert.True(squad.LetsAddAnotherSoldier(3, 2));
        Assert.Equal(60, squad.CurrentPoints);
        Assert.False(squad.IsAnotherSoldierAffordable(1, 7));
        Assert.True(squad.LetsRemoveSoldier(3, 2));
        Assert.False(squad.LetsRemoveSoldier(3));
        Assert.Equal(40, squad.CurrentPoints);
        EngineLoop.Reset();
    }

    [Fact]
    public void ALoadedSquadIsRepairedAgainstTheCatalogue()
    {
        Generation1Squad();
        var saved = new SquadData(0, "saved");
        saved.AddHelicopter("mi24", 3, true);
        saved.AddHelicopter("mi2", 1, true);
        saved.AddHelicopter("gone", 1, true);
        saved.AddHelicopter("ka50", 1, true);
        saved.FixIfNeeded();
        Assert.Equal(1, saved.Generation);
        Assert.Equal(new[] {"mi24", "mi2"}, saved.Helicopters.ConvertAll(h => h.Model));
        Assert.Equal(1, saved.Helicopters[0].Armament);
        EngineLoop.Reset();
    }

    [Fact]
    public void AnArmamentUpgradeNeedsOnlyThePriceDifferenceToFit()
    {
        var squad = Generation1Squad();
        squad.LetsTryHelicopter("mi2");
        squad.AddHelicopterToSquad();
        squad.LetsTryHelicopter("mi24");
        squad.AddHelicopterToSquad();
        Assert.False(squad.IsModificationAffordable(2, true));
        squad.DeleteHelicopterFromSquad("mi2");
        Assert.True(squad.IsModificationAffordable(2, true));
        squad.LetsTryModification(2);
        Assert.Equal(130, squad.CurrentPoints);
        EngineLoop.Reset();
    }

    [Fact]
    public void AReplacementIsCreditedWithTheSoldiersOfTheHelicopterItReplaces()
    {
        var squad = Generation1Squad();
        squad.LetsTryHelicopter("mi2");
        squad.AddHelicopterToSquad();
        Assert.True(squad.LetsAddAnotherSoldier(3, 6));
        Assert.Equal(100, squad.CurrentPoints);
        // The mi24 costs 100, as much as the mi2 with its six soldiers that leave the squad with it.
        squad.LetsTryHelicopter("mi24");
        Assert.True(squad.SetHelicopterInSquad(0));
        Assert.Equal("mi24", squad.GetSquad().Helicopters[0].Model);
        Assert.Equal(100, squad.CurrentPoints);
        EngineLoop.Reset();
    }

    [Fact]
    public void ACopyOfAnAmericanSquadKeepsItsNation()
    {
        var squad = Generation1Squad();
        squad.LetsTryHelicopter("ah1");
        Assert.True(squad.AddHelicopterToSquad());
        var copy = SquadData.CreateCopy(squad.GetSquad());
        Assert.Equal(EnhancedNationTeam.TeamB, copy.NationTeam);
        Assert.True(SquadData.AreTheSame(squad.GetSquad(), copy));
        EngineLoop.Reset();
    }

    [Fact]
    public void SquadsAreSavedAndLoadedBackWithoutTheEmptyOnes()
    {
        Generation1Squad();
        PlayerData.NewSquad(new SquadData(1, "test-empty"));
        var squad = new SquadData(1, "test-squad");
        squad.AddHelicopter("mi24", 1);
        PlayerData.NewSquad(squad);

        PlayerData.Initialize();
        Assert.Equal(("test-squad", "mi24"), (PlayerData.CurrentSquad.Name, PlayerData.CurrentSquad.Helicopters[0].Model));
        Assert.NotSame(squad, PlayerData.CurrentSquad);
        Assert.DoesNotContain(PlayerData.SquadList, s => s.Name == "test-empty");
        EngineLoop.Reset();
        ForgetSquads();
    }

    /// <summary>The player's squads are static: leave none of a test's for the other tests.</summary>
    private static void ForgetSquads()
    {
        typeof(PlayerData).GetField("squads", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<SquadData>());
        typeof(PlayerData).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void AHandEditedCurrentSquadNameThatIsNotBase64IsTakenAsNone() => LoadWithCurrentSquadName(() => PlayerPrefs.SetString("CurrentSquadName", "test-squad"));

    [Fact]
    public void AStoredCurrentSquadNameOfATypeTheGameNeverSavesIsRefused() => LoadWithCurrentSquadName(() =>
    {
        PlayerPrefsSerializer.Save("CurrentSquadName", new List<string> {"test-squad"});
        Assert.Null(PlayerPrefsSerializer.Load("CurrentSquadName"));
    });

    /// <summary>The saved squads load with the current squad name stored by <paramref name="store"/>; the first squad becomes the current one.</summary>
    private static void LoadWithCurrentSquadName(Action store)
    {
        Generation1Squad();
        var squad = new SquadData(1, "test-squad");
        squad.AddHelicopter("mi24", 1);
        PlayerData.NewSquad(squad);
        store();

        PlayerData.Initialize();
        Assert.Equal("test-squad", PlayerData.CurrentSquad.Name);
        EngineLoop.Reset();
        ForgetSquads();
    }
}
