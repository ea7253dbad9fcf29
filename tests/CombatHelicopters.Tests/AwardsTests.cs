using System.Collections.Generic;
using System.Linq;
using ServerCommon.DataClasses;
using Xunit;

public class AwardsTests
{
    // Criteria are { stat event, amount }; stats below are indexed by event.
    private const string Json = @"{ ""Awards"": [
        { ""AwardId"": 1, ""Name"": ""Wings"", ""Active"": true, ""Promotion"": true, ""Criteria"": [ { ""Event"": 0, ""Amount"": 5 } ] },
        { ""AwardId"": 2, ""Name"": ""Wings2"", ""Active"": true, ""Previous_Stage"": ""Wings"", ""Criteria"": [ { ""Event"": 0, ""Amount"": 10 } ] },
        { ""AwardId"": 3, ""Name"": ""Ace"", ""Active"": true, ""PartialAmount"": 2,
          ""Criteria"": [ { ""Event"": 0, ""Amount"": 5 }, { ""Event"": 1, ""Amount"": 3 }, { ""Event"": 2, ""Amount"": 1 } ] },
        { ""AwardId"": 4, ""Name"": ""Veteran"", ""Active"": true, ""Promotion"": true, ""Criteria"": [ { ""Event"": 1, ""Amount"": 1 } ],
          ""RequiredAwards"": [ { ""AwardId"": 1, ""Amount"": 3 } ] },
        { ""AwardId"": 5, ""Name"": ""Old"", ""Active"": false, ""Criteria"": [ { ""Event"": 0, ""Amount"": 0 } ] } ] }";

    [Fact]
    public void AwardsDataNamesThePromotionAwards()
    {
        GameData.ProvideRawAwardsData(Json);
        // Awards 1 and 4 carry the Promotion flag.
        Assert.Equal(new List<int> {1, 4}, GameData.GetPromotionAwards());
        Assert.Equal(3, GameData.GetAwardInfo().GetAwardId("Ace"));
        Assert.Null(GameData.GetAwardInfo().GetAward(9));
    }

    /// <summary>
    /// Award 1 (Wings) is held veteranWings times; earnedNow lists awards counted as earned in the
    /// same pass.
    /// </summary>
    private static int[] Possible(int[] stats, int veteranWings, params int[] earnedNow) =>
        new AwardsManager(Json).ParsePossibleAwards(stats, new List<GameUserAward> {new GameUserAward(1) {Num = veteranWings}},
            earnedNow.ToList()).Select(a => a.AwardId).ToArray();

    [Fact]
    public void AwardsNeedAllOrEnoughCriteriaTheirRequiredAwardsAndNoHigherStage()
    {
        // Stats 5,3,0: Wings meets its 5; Ace meets two of three criteria, its PartialAmount;
        // Veteran needs three Wings, two held plus one earned now.
        Assert.Equal(new[] {1, 3, 4}, Possible(new[] {5, 3, 0}, 2, 1));
        // With only two Wings held, Veteran drops out.
        Assert.Equal(new[] {1, 3}, Possible(new[] {5, 3, 0}, 2));
        // At 10, Wings2 supersedes Wings; Ace meets only one criterion; Old is inactive even
        // though its amount is 0.
        Assert.Equal(new[] {2}, Possible(new[] {10, 0, 0}, 0));
    }

    [Fact]
    public void OnlyTheHighestStageReachedRemainsWhenTheChainIsStoredOutOfStageOrder()
    {
        const string chain = @"{ ""Awards"": [
            { ""AwardId"": 2, ""Name"": ""Wings2"", ""Active"": true, ""Previous_Stage"": ""Wings"", ""Criteria"": [ { ""Event"": 0, ""Amount"": 10 } ] },
            { ""AwardId"": 3, ""Name"": ""Wings3"", ""Active"": true, ""Previous_Stage"": ""Wings2"", ""Criteria"": [ { ""Event"": 0, ""Amount"": 20 } ] },
            { ""AwardId"": 1, ""Name"": ""Wings"", ""Active"": true, ""Criteria"": [ { ""Event"": 0, ""Amount"": 5 } ] } ] }";
        Assert.Equal(new[] {3}, new AwardsManager(chain).ParsePossibleAwards(new[] {20, 0, 0}, new List<GameUserAward>(), new List<int>())
            .Select(a => a.AwardId));
    }
}
