// Stand-in game server: mail kept per character in memory. The client only reads, collects and
// deletes mail; the server writes it: a welcome letter with a gift on a character's first entry,
// and a notice to a member its guild removes.
using System.Runtime.CompilerServices;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace GameServer;

public class MailRecord
{
    public List<UserMail> Mail { get; } = new();
    public bool Welcomed { get; set; }
}

public partial class PlayerConnection
{
    public static readonly TimeSpan MailDuration = TimeSpan.FromDays(30);

    private static readonly ConditionalWeakTable<CharacterRecord, MailRecord> MailRecords = new();
    private static int _lastMailId;

    public static MailRecord MailOf(CharacterRecord character) => MailRecords.GetValue(character, _ => new MailRecord());

    /// <summary>Keeps a mail for the character, shown at once when it is in the game.</summary>
    private void SendMail(CharacterRecord to, string sender, string message, List<UserItem> items)
    {
        UserMail mail = new()
        {
            Id = Interlocked.Increment(ref _lastMailId), Sender = sender, Message = message, ExpiryDate = _world.Time.CurrentTime + MailDuration, Items = items,
        };
        MailOf(to).Mail.Add(mail);
        Online(to)?.Send(new MailNew { Mail = mail });
    }

    /// <summary>On entering the game: the mail not yet expired, and on the first entry a welcome with a few potions.</summary>
    private void SendMailList()
    {
        MailRecord record = MailOf(Player.Character);
        record.Mail.RemoveAll(x => x.ExpiryDate < _world.Time.CurrentTime);
        Send(new MailList { Mail = record.Mail.ToList() });

        if (record.Welcomed) return;
        record.Welcomed = true;

        ItemInfo potion = _world.Context.GetItems<ItemInfo>().First(x => x.Effect == ItemEffect.HealthPotion);
        SendMail(Player.Character, "Game Master", $"Welcome, {Player.Character.Name}! Here are a few potions for the road.",
            [new UserItem(potion) { Id = _world.NextItemId(), Amount = 3 }]);
    }

    /// <summary>Moves a mail's items into the bag; the mail stays, empty.</summary>
    private void CollectMail(UserMail mail)
    {
        if (mail.Items.Count == 0) return;

        foreach (UserItem item in mail.Items.Where(x => x.Amount > 0))
            GiveItem(item, true);
        mail.Items = new List<UserItem>();
        Send(new MailUpdate { Mail = mail });
    }

    public void Process(MailCollect p)
    {
        if (Player == null) return;

        UserMail mail = MailOf(Player.Character).Mail.FirstOrDefault(x => x.Id == p.Id);
        if (mail != null) CollectMail(mail);
    }

    public void Process(MailCollectAll p)
    {
        if (Player == null) return;

        foreach (UserMail mail in MailOf(Player.Character).Mail)
            CollectMail(mail);
    }

    /// <summary>Deletes every mail whose items have been collected; mail still holding items stays.</summary>
    public void Process(MailDeleteAll p)
    {
        if (Player == null) return;

        foreach (UserMail mail in MailOf(Player.Character).Mail.Where(x => x.Items.Count == 0).ToList())
        {
            MailOf(Player.Character).Mail.Remove(mail);
            Send(new MailDelete { Id = mail.Id });
        }
    }
}
