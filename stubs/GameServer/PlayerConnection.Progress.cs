// Stand-in game server: the character's progress (achievements, collections and the hunting log).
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
    /// <summary>Each character's progress: its counts, the achievements claimed, the collection targets filled and a hunting log per monster.</summary>
    private class Progress
    {
        public readonly AchievementStats Stats = new();
        public readonly List<AchievementInfo> Achieved = new();
        public readonly List<CollectionTargetInfo> Collected = new();
        public readonly Dictionary<MonsterInfo, UserHuntingLog> HuntingLogs = new();
    }

    private static readonly ConditionalWeakTable<CharacterRecord, Progress> CharacterProgress = new();

    private Progress Record => CharacterProgress.GetOrCreateValue(Player.Character);

    private void SendProgress()
    {
        Send(new AchievementList { Achievements = Record.Achieved.ToList() });
        Send(new AchievementStatsUpdate { Stats = Record.Stats });
        Send(new CollectionList
        {
            Collections = _world.Context.GetItems<CollectionInfo>().Where(x => x.Targets.All(Record.Collected.Contains)).ToList(),
            CollectionProgress = Record.Collected.ToList(),
        });
        Send(new HuntingLogList { List = Record.HuntingLogs.Values.ToList() });
    }

    /// <summary>A kill counts for the achievements and in the hunting log of its monster (or the one it counts toward).</summary>
    private void Hunted(MonsterObject monster)
    {
        Record.Stats.Kills++;
        Send(new AchievementStatsUpdate { Stats = Record.Stats });

        UserHuntingLog log = HuntingLog(monster);
        log.KillCount++;
        log.Experience += monster.Info.Level * 10L;
        log.Complete = log.Monster.HuntingLogExperience > 0 && log.Experience >= log.Monster.HuntingLogExperience;
        Send(new HuntingLogList { List = Record.HuntingLogs.Values.ToList() });
    }

    /// <summary>A hit in a fight counts in the monster's hunting log: the damage the character dealt or took, and its death by it.</summary>
    public void Fought(MonsterObject monster, int dealt, int taken)
    {
        UserHuntingLog log = HuntingLog(monster);
        log.DamageDealt += dealt;
        log.DamageTaken += taken;
        if (taken > 0 && Player.Dead) log.DeathCount++;
        Send(new HuntingLogList { List = Record.HuntingLogs.Values.ToList() });
    }

    /// <summary>The hunting log of the monster (or of the one it counts toward), begun at its first use.</summary>
    private UserHuntingLog HuntingLog(MonsterObject monster)
    {
        MonsterInfo info = monster.Info.HuntingLog ?? monster.Info;
        if (!Record.HuntingLogs.TryGetValue(info, out UserHuntingLog log)) Record.HuntingLogs[info] = log = new UserHuntingLog { Monster = info };
        return log;
    }

    /// <summary>Claims an achievement whose count has reached its target: it is marked achieved and its rewards for the class are given.</summary>
    public void Process(AchievementComplete p)
    {
        AchievementInfo info = Player == null ? null : _world.Context.GetItems<AchievementInfo>().FirstOrDefault(x => x.Index == p.AchievementId);
        if (info == null || Record.Achieved.Contains(info) || Functions.GetProgress(info, Record.Stats) < info.TargetAmount ||
            (info.PreviousAchievement != null && !Record.Achieved.Contains(info.PreviousAchievement))) return;

        Record.Achieved.Add(info);
        foreach (AchievementRewardInfo reward in info.Rewards.Where(x => x.Item != null && Functions.IsCorrectClass(Player.Character.Class, x.RequiredClass)))
            GiveItem(new UserItem(reward.Item) { Id = _world.NextItemId(), Amount = reward.Amount, Stats = new Stats(reward.Stats) }, true);
        Send(new AchievementUpdate { Achievement = info });
    }

    /// <summary>Takes one matching inventory item for an open collection target; the last target completes the collection.</summary>
    public void Process(CollectionAdd p)
    {
        CollectionTargetInfo target = p.Target;
        UserItem item = Player == null || target?.Collection == null || Record.Collected.Contains(target) ? null
            : Player.Character.Items.FirstOrDefault(x => x.Grid == GridType.Inventory && !x.IsLocked && target.MatchesUserItem(x));
        if (item == null) return;

        TakeItem(item, 1);
        Record.Collected.Add(target);
        Send(new CollectionProgress { Target = target });
        if (target.Collection.Targets.All(Record.Collected.Contains))
            Send(new CollectionComplete { Collection = target.Collection });
    }
}
