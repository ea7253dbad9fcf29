using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CooldownTests
{
    [Fact]
    public void ALostHelicopterWaitsOutItsCooldownInThatBattleOnlyAndOldBattlesAreForgottenAndCooldownsAreSaved()
    {
        PlayerData.ModelDead("test-mi24", "test-battle", 90);
        Assert.False(PlayerData.IsModelReadyForBattle("test-mi24", "test-battle"));
        // 90 seconds reads as 01:30, or 01:29 if a second passes before the read.
        Assert.Contains(PlayerData.GetModelRepairTimeString("test-mi24", "test-battle"), new[] {"01:30", "01:29"});
        Assert.True(PlayerData.IsModelReadyForBattle("test-mi24", "test-other-battle"));
        Assert.True(PlayerData.IsModelReadyForBattle("test-mi8", "test-battle"));

        // This entry ended 21 minutes ago, which is old enough for ClearOldCooldowns to drop it.
        PlayerData.cooldownData["test-old-battle"] = new PlayerData.BattleCooldown
            {modelCooldowns = {["test-mi24"] = System.DateTime.Now.AddMinutes(-21)}};
        PlayerData.ClearOldCooldowns();
        Assert.False(PlayerData.cooldownData.ContainsKey("test-old-battle"));
        // Cooldowns are stored under the "ModelCooldown" key, so a live one must still be there
        // after loading.
        var saved = (Dictionary<string, PlayerData.BattleCooldown>) PlayerPrefsSerializer.Load("ModelCooldown");
        Assert.True(saved["test-battle"].GetCooldown("test-mi24") > System.DateTime.Now);

        // A repair of 0 seconds makes the model ready again at once.
        PlayerData.ModelRepair("test-mi24", "test-battle", 0);
        Assert.True(PlayerData.IsModelReadyForBattle("test-mi24", "test-battle"));
    }

    [Fact]
    public void InHistoricCampaignsDifficultyDecidesBetweenLossAndAShortRepair()
    {
        EngineLoop.Reset();
        // A HistoricMissionMaster in the scene puts the historic campaign rules in play.
        new GameObject("historic").AddComponent<HistoricMissionMaster>();
        // At difficulty 2 a loss never ends, shown as "--:--", and a 45-second repair reads 00:30.
        PlayerData.HistoricSettings = new PlayerData.HistoricCampaignSettings(null, null, 2);
        PlayerData.ModelDead("test-mi24", "test-battle", 60);
        PlayerData.ModelRepair("test-mi8", "test-battle", 45);
        Assert.False(PlayerData.IsModelReadyForBattle("test-mi24", "test-battle"));
        Assert.Equal("--:--", PlayerData.GetModelRepairTimeString("test-mi24", "test-battle"));
        Assert.Contains(PlayerData.GetModelRepairTimeString("test-mi8", "test-battle"), new[] {"00:30", "00:29"});

        // At difficulty 1 the same 60-second loss becomes a repair that reads 00:10.
        PlayerData.HistoricSettings = new PlayerData.HistoricCampaignSettings(null, null, 1);
        PlayerData.ModelDead("test-mi24", "test-battle", 60);
        Assert.False(PlayerData.IsModelReadyForBattle("test-mi24", "test-battle"));
        Assert.Contains(PlayerData.GetModelRepairTimeString("test-mi24", "test-battle"), new[] {"00:10", "00:09"});
        EngineLoop.Reset();
        // Cleared so that later tests run outside a historic campaign.
        PlayerData.HistoricSettings = null;
    }
}
