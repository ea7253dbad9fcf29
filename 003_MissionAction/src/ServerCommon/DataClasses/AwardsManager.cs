/*
 * Decides which awards a player has just earned from a table of award rules. Each rule needs
 * stat-event thresholds, either all of them or at least a partial count, and optionally a number
 * of earlier awards. Counts of earlier awards come from the saved ones plus those earned in the
 * current pass. The table is set by ProcessAwards, either from the constructors or directly, and
 * every lookup reads it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ServerCommon.DataClasses
{
    public class AwardData
    {
        public List<AwardCriteria> Awards;
    }

    public class AwardCriteria : GameDataPiece
    {
        public int AwardId;
        public string Name;
        public string Type;

        //0 no partial
        //1+ partial progression
        public int PartialAmount = -1;

        [JsonProperty(PropertyName = "Previous_Stage")]
        public string PreviousStage;

        public List<StatEventAmount> Criteria;
        public List<AwardAmount> RequiredAwards;

        public bool Active;
        public bool Promotion;

    }
    public class StatEventAmount
    {
        public int Event;
        public int Amount;
    }

    public class AwardAmount
    {
        public int AwardId;
        public int Amount;

    }

    public class AwardsManager
    {
        public AwardData AwardsInfo { get; private set; }

        public AwardsManager() { }
        public AwardsManager(string jsonData) : this(JsonConvert.DeserializeObject<AwardData>(jsonData)) { }
        public AwardsManager(AwardData awards)
        {
            ProcessAwards(awards);
        }

        public List<AwardCriteria> ParsePossibleAwards(int[] statEvents, List<GameUserAward> existingAwards, List<int> earnedAwardIds)
        {

            List<AwardCriteria> posawards = new List<AwardCriteria>();
            
            if (AwardsInfo != null && AwardsInfo.Awards != null)
            {
                foreach (AwardCriteria award in AwardsInfo.Awards)
                {

                    if (!award.Active)
                        continue;

                    //evaluate stat criteria
                    bool criteriaMet = false;
                    // In partial mode, the criteria met are counted. With 3 criteria and
                    // PartialAmount 2, meeting any 2 qualifies. With no criteria the count is 0,
                    // so the award never qualifies.
                    if(award.PartialAmount > 0)
                    {
                        int partial = 0;
                        foreach(var aw in award.Criteria)
                        {
                            // Event is used directly as an index into statEvents, so every Event
                            // must lie inside that array.
                            if (statEvents[aw.Event] >= aw.Amount)
                                partial++;
                        }
                        if (partial >= award.PartialAmount)
                        {
                            criteriaMet = true;
                        }
                    }
                    else
                    {
                        // Otherwise every criterion must be met, and the first failure stops the
                        // loop. An empty Criteria list leaves criteriaMet false.
                        foreach (var aw in award.Criteria)
                        {
                            if (statEvents[aw.Event] >= aw.Amount)
                                criteriaMet = true;
                            else
                            {
                                criteriaMet = false;
                                break;
                            }
                        }
                    }

                    if (criteriaMet)
                    {
                        if(award.RequiredAwards != null && award.RequiredAwards.Count > 0)
                        {
                            int currenthad = 0;
                            // For each required award, the count is the saved Num plus one if the
                            // award is in earnedAwardIds. The loop stops at the first shortfall,
                            // which leaves currenthad below the total and rejects the award.
                            foreach(var required in award.RequiredAwards)
                            {
                                var possibleMatch = 0;
                                if (existingAwards.Exists(aw => aw.Id == required.AwardId))
                                    possibleMatch +=
                                        existingAwards.Find(aw => aw.Id == required.AwardId).Num;
                                if(earnedAwardIds.Contains(required.AwardId))
                                    possibleMatch += 1;

                                if (possibleMatch >= required.Amount)
                                    currenthad++;
                                else
                                    break;
                            }
                            if(currenthad< award.RequiredAwards.Count)
                                criteriaMet = false;
                        }
                    }

                    if (criteriaMet)
                    {
                        posawards.Add(award);
                    }

                    
                }

                List<AwardCriteria> candidates = new List<AwardCriteria>(posawards);
                // Drops every award named as PreviousStage by another qualifying award. If Bronze
                // and Silver both qualify and Silver's PreviousStage is "Bronze", only Silver is
                // returned.
                posawards.RemoveAll(a => candidates.Exists(na => na.PreviousStage == a.Name));
            }



            return posawards;
        }


        public void ProcessAwards(AwardData awards)
        {
            AwardsInfo = awards;
        }



        public int GetAwardId(string name)
        {
            // Returns 0 when no award has this name. AwardsInfo must already be set.
            int id = 0;
            var award = AwardsInfo.Awards.Find(a => a.Name == name);
            if (award != null)
                id = award.AwardId;

            return id;
        }

        public AwardCriteria GetAward(int id)
        {
            // Returns null when no award has this id.
            return AwardsInfo.Awards.Find(a => a.AwardId == id);
        }
    }
}
