// Stand-in game server: quests (accept, progress, complete), crafting and the rankings.
using System.Runtime.CompilerServices;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace GameServer;

public partial class PlayerConnection
{
    /// <summary>Each character's quests.</summary>
    private static readonly ConditionalWeakTable<CharacterRecord, List<UserQuest>> CharacterQuests = new();

    private List<UserQuest> Quests => CharacterQuests.GetOrCreateValue(Player.Character);

    /// <summary>What the client is told when its character enters the game: quests, market orders, store purchases, progress and the rankings' sizes.</summary>
    public void SendTradeJobs()
    {
        Send(new QuestList { Quests = Quests.ToList() });
        SendMarketOrders();
        SendStoreSales();
        SendProgress();
        Send(new RankingInformation
        {
            RankingCounts = new Dictionary<RankingType, int> { [RankingType.Level] = _world.AllCharacters.Count() },
            NextUpdate = _world.Time.CurrentTime,
        });
    }

    #region Quests

    private static UserQuest Copy(UserQuest quest) => new()
    {
        Info = quest.Info, Progress = quest.Progress, CompleteCount = quest.CompleteCount, IsAccepted = quest.IsAccepted, IsCompleted = quest.IsCompleted, Track = quest.Track,
    };

    /// <summary>Takes a quest the character meets the requirements of (level, class, the previous quest done) and has not taken.</summary>
    public void Process(QuestAccept p)
    {
        if (Player == null) return;

        QuestInfo info = _world.Context.GetItems<QuestInfo>().FirstOrDefault(x => x.Index == p.QuestId);
        if (info == null || Quests.Any(x => x.Info == info) || Player.Character.Level < info.RequiredLevel ||
            !Functions.IsCorrectClass(Player.Character.Class, info.RequiredClass) ||
            (info.PreviousQuest != null && !Quests.Any(x => x.Info == info.PreviousQuest && x.CompleteCount > 0))) return;

        UserQuest quest = new() { Info = info, IsAccepted = true, Track = true };
        Quests.Add(quest);
        Send(new QuestUpdate { Quest = Copy(quest) });
    }

    /// <summary>Hands in a quest whose task is done and gives its rewards for the character's class.</summary>
    public void Process(QuestComplete p)
    {
        UserQuest quest = Player == null ? null : Quests.FirstOrDefault(x => x.Info.Index == p.QuestId && x.IsAccepted && !x.IsCompleted);
        if (quest == null || quest.Progress < quest.Info.TaskCount || Player.Dead) return;

        quest.IsCompleted = true;
        quest.CompleteCount++;
        quest.Track = false;
        Send(new QuestUpdate { Quest = Copy(quest) });

        foreach (QuestRewardInfo reward in quest.Info.Rewards.Where(x => x.Item != null && Functions.IsCorrectClass(Player.Character.Class, x.RequiredClass)))
        {
            switch (reward.Item.Effect)
            {
                case ItemEffect.Gold:
                    ChangeGold(reward.Amount);
                    break;
                case ItemEffect.Experience:
                    GiveExperience(reward.Amount, 0);
                    break;
                default:
                    GiveItem(new UserItem(reward.Item) { Id = _world.NextItemId(), Amount = reward.Amount, Stats = new Stats(reward.Stats) }, true);
                    break;
            }
        }
    }

    /// <summary>Gives up a quest under way; it can be taken again.</summary>
    public void Process(QuestAbandon p)
    {
        UserQuest quest = Player == null ? null : Quests.FirstOrDefault(x => x.Info.Index == p.QuestId && x.IsAccepted && !x.IsCompleted);
        if (quest == null) return;

        Quests.Remove(quest);
        Send(new QuestUpdate { Quest = new UserQuest { Info = quest.Info } });
    }

    public void Process(Shared.Network.Game.QuestTrack p)
    {
        UserQuest quest = Player == null ? null : Quests.FirstOrDefault(x => x.Info.Index == p.QuestId);
        if (quest == null) return;

        quest.Track = p.Track;
        Send(new Shared.Network.Server.QuestTrack { Quest = quest.Info, Track = quest.Track });
    }

    /// <summary>One more step on the quests under way of these types whose targets match (a target with no map or monster matches any; no targets match all).</summary>
    private void QuestStep(Func<QuestTargetInfo, bool> matches, params QuestType[] types)
    {
        foreach (UserQuest quest in Quests.Where(x => x.IsAccepted && !x.IsCompleted && x.Progress < x.Info.TaskCount && types.Contains(x.Info.QuestType)))
        {
            if (quest.Info.Targets.Count > 0 && !quest.Info.Targets.Any(matches)) continue;

            quest.Progress++;
            Send(new QuestProgress { Quest = quest.Info, Progress = quest.Progress });
        }
    }

    /// <summary>A monster this player killed counts for its kill and hunt quests and the player's progress.</summary>
    public void MonsterKilled(MonsterObject monster)
    {
        if (Player == null) return;
        QuestStep(x => (x.Map == null || x.Map == monster.Map) && (x.Monster == null || x.Monster == monster.Info),
            QuestType.KillMonster, QuestType.TaskKillMonster, QuestType.MonsterHunt);
        Hunted(monster);
    }

    /// <summary>The client says a window opened that a window quest under way asks for.</summary>
    public void Process(QuestOpenWindow p)
    {
        if (Player == null) return;
        QuestStep(x => x.Window == p.Window, QuestType.Windows, QuestType.OpenWindow, QuestType.TaskOpenWindow);
    }

    #endregion

    #region Crafting

    /// <summary>
    /// Makes a recipe's result from the inventory stacks chosen, one per material in order, each
    /// matching it as the craft window picks them (the item, or any common item of the range a
    /// refine or food material allows; stats and durability) with enough of it; the materials are used up.
    /// </summary>
    public void Process(CraftItem p)
    {
        if (Player == null || Player.Dead) return;

        CraftInfo craft = _world.Context.GetItems<CraftInfo>().FirstOrDefault(x => x.Index == p.Id);
        if (craft?.Result == null || p.Materials.Count != craft.Materials.Count) return;

        List<UserItem> stacks = new();
        for (int i = 0; i < craft.Materials.Count; i++)
        {
            CraftMaterialInfo material = craft.Materials[i];
            UserItem item = Player.Character.FindItem(GridType.Inventory, p.Materials[i].Id);
            bool kind = item != null && (item.Info == material.Item || material.Item.Effect switch
            {
                ItemEffect.RefineItem => item.Info.Type > ItemType.Shield && item.Info.Type <= ItemType.Amulet && item.Info.Rarity == ItemRarity.Common,
                ItemEffect.GenerateFood => item.Info.Type == ItemType.Format && item.Info.Rarity == ItemRarity.Common,
                _ => false,
            });
            if (!kind || stacks.Contains(item) || !item.IsMaterial || item.IsLocked || !item.Stats.IsMatch(material.Stats) ||
                item.Durability < material.Durability || item.Amount < material.Amount) return;
            stacks.Add(item);
        }

        for (int i = 0; i < stacks.Count; i++)
            TakeItem(stacks[i], craft.Materials[i].Amount);
        GiveItem(new UserItem(craft.Result) { Id = _world.NextItemId(), Amount = craft.Amount, Stats = new Stats(craft.Stats) }, true);
    }

    #endregion

    #region Rankings

    /// <summary>The ranks asked for (zero-based) of every character by level, then experience.</summary>
    public void Process(RankingGet p)
    {
        if (Player == null || p.RankingType != RankingType.Level) return;

        List<CharacterRecord> ranked = _world.AllCharacters.OrderByDescending(x => x.Level).ThenByDescending(x => x.Experience).ThenBy(x => x.Id).ToList();
        Send(new GetRankings
        {
            RankingType = p.RankingType,
            Ranks = p.Ranks.Where(x => x >= 0 && x < ranked.Count).Distinct().Select(x => new ClientRanking
            {
                Rank = x, Name = ranked[x].Name, Class = ranked[x].Class, Level = ranked[x].Level, ExperienceGained = ranked[x].Experience,
                Online = Playing(ranked[x]) != null,
            }).ToList(),
        });
    }

    #endregion
}
