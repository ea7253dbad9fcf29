using System;
using System.Collections.Generic;
using ServerCommon.DataClasses;
using Xunit;

// The game's classes keep static state (settings, statistics, the engine's log), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TechTreeTests
{
    // mi24 (10) is free, with variants 2 (11) and 3 (12), flares (13) and a door gunner (14);
    // mi28 (20) needs mi24; ka50 (30) is blocked.
    private const string Json = @"{ ""NationalTrees"": [ { ""Nation"": 1, ""TechTree"": [
        { ""Id"": 10, ""Cost"": 0, ""Model"": ""mi24"", ""DefaultVariant"": 1,
          ""Variants"": [ { ""Id"": 11, ""Variant"": 2, ""Cost"": 50 }, { ""Id"": 12, ""Variant"": 3, ""Cost"": 70, ""Condition"": [] } ],
          ""Flares"": { ""Id"": 13, ""Cost"": 20 }, ""Gunners"": [ { ""Id"": 14, ""Gunner"": 1, ""Cost"": 30, ""Condition"": [10] } ] },
        { ""Id"": 20, ""Cost"": 100, ""Model"": ""mi28"", ""Condition"": [10] },
        { ""Id"": 30, ""Cost"": -1, ""Model"": ""ka50"" } ] } ] }";

    [Fact]
    public void TreeLoadedFromJsonDecidesWhatCanBeResearched()
    {
        var tree = new TechTreeManager(Json);
        Assert.Equal("mi28", tree.GetHelicopterName(20));
        // 100 points exactly meet mi28's cost.
        Assert.True(tree.IsResearchable(20, 100, new int[0]));
        // Variant 3 (12) needs variant 2 (11) first. Its empty Condition list counts as none
        // given.
        Assert.False(tree.IsResearchable(12, 500, new int[0]));
        Assert.True(tree.IsResearchable(12, 500, new[] {11}));
    }

    [Fact]
    public void BlockedUnknownAndTooCostlyItemsAreNotResearchable()
    {
        var tree = new TechTreeManager(Json);
        // A cost of -1 blocks the item whatever the points.
        Assert.False(tree.IsResearchable(30, 1000, new int[0]));
        Assert.False(tree.IsResearchable(20, 99, new int[0]));
        Assert.False(tree.IsResearchable(99, 1000, new int[0]));
        Assert.True(tree.IsItemBlocked(30));
        // An unknown id reads as not blocked, though it is not researchable either.
        Assert.False(tree.IsItemBlocked(99));
        // 11 is a variant id, not a helicopter id.
        Assert.Null(tree.GetHelicopter(11));
    }

    [Fact]
    public void PartsWithoutConditionsNeedTheirHelicopterOrThePreviousVariant()
    {
        var tree = new TechTreeManager(Json);
        Assert.Equal(new List<int> {10}, tree.GetItemConditions(11));
        Assert.Equal(new List<int> {11}, tree.GetItemConditions(12));
        Assert.Equal(new List<int> {10}, tree.GetItemConditions(13));
        // A helicopter without Gunners gets an empty list, not null.
        Assert.Empty(tree.GetHelicopter(20).Gunners);
    }

    [Fact]
    public void VariantsResolveByNumberAndTheDefaultVariantIsTheHelicopterItself()
    {
        var tree = new TechTreeManager(Json);
        Assert.Equal(12, tree.GetVariantID(10, 3));
        // The default variant number resolves to the helicopter's own id, and an unknown number
        // gives -1.
        Assert.Equal(10, tree.GetVariantID(10, 1));
        Assert.Equal(-1, tree.GetVariantID(10, 7));
        Assert.Equal(70, tree.GetVariantCost(10, 3));
        Assert.Equal(0, tree.GetVariantCost(10, 1));
        Assert.Equal(1, tree.FindDoorgunner(10, 1).Gunner);
        Assert.Null(tree.FindDoorgunner(10, 2));
    }

    [Fact]
    public void RepeatedIdsOrModelsAreRejected()
    {
        // A repeated id and a repeated model each throw ArgumentException.
        Assert.Throws<ArgumentException>(() => new TechTreeManager(Json.Replace(@"""Id"": 30", @"""Id"": 20")));
        Assert.Throws<ArgumentException>(() => new TechTreeManager(Json.Replace(@"""ka50""", @"""mi28""")));
    }
}
