/*
 * Checks KeyBindInfo: the defaults Reset gives each action, IsMatch against the modifiers and key
 * of either slot, and Reset undoing edits. Defaults are built by the Default helper, and the
 * uniqueness check gathers both slots of every action.
 */
using System.Linq;
using System.Windows.Forms;
using Game.Envir;
using Xunit;

namespace Game.Tests.Game;

public class KeyBindTests
{
    /// <summary>
    /// Reset fills in the default keys for the action set before it.
    /// </summary>
    private static KeyBindInfo Default(KeyBindAction action)
    {
        KeyBindInfo bind = new KeyBindInfo { Action = action };
        bind.Reset();
        return bind;
    }

    [Fact]
    public void DefaultsFollowTheBarsAndNoTwoActionsShareAKey()
    {
        // Magic13's default needs one modifier with F1, while Magic12 and W need none.
        Assert.True(Default(KeyBindAction.Magic13).IsMatch(true, false, false, Keys.F1));
        Assert.True(Default(KeyBindAction.Magic12).IsMatch(false, false, false, Keys.F12));
        Assert.True(Default(KeyBindAction.W).IsMatch(false, false, false, Keys.D2));

        // Both slots of every action except None are gathered as modifier and key combinations,
        // empty slots dropped; the count staying the same after Distinct means no combination is
        // bound twice.
        var combos = Enum.GetValues(typeof(KeyBindAction)).Cast<KeyBindAction>()
            .Where(x => x != KeyBindAction.None)
            .Select(Default)
            .SelectMany(x => new[] { (x.Control1, x.Alt1, x.Shift1, x.Key1), (x.Control2, x.Alt2, x.Shift2, x.Key2) })
            .Where(x => x.Item4 != Keys.None)
            .ToList();

        Assert.Equal(combos.Count, combos.Distinct().Count());
    }

    [Fact]
    public void MatchNeedsTheExactModifiersOfEitherSlot()
    {
        // Slot 1 is Alt with I, and slot 2 is F9 with no modifiers.
        KeyBindInfo bind = new KeyBindInfo { Action = KeyBindAction.Inventory, Alt1 = true, Key1 = Keys.I, Key2 = Keys.F9 };

        Assert.True(bind.IsMatch(false, true, false, Keys.I));
        Assert.False(bind.IsMatch(false, false, false, Keys.I));
        // An extra modifier fails just like a missing one, and Keys.None never matches.
        Assert.False(bind.IsMatch(true, true, false, Keys.I));
        Assert.True(bind.IsMatch(false, false, false, Keys.F9));
        Assert.False(bind.IsMatch(false, false, false, Keys.None));
    }

    [Fact]
    public void ResetClearsEditedKeys()
    {
        KeyBindInfo bind = Default(KeyBindAction.Character);
        bind.Shift2 = true;
        bind.Key2 = Keys.Z;

        bind.Reset();

        Assert.False(bind.Shift2);
        Assert.Equal(Default(KeyBindAction.Character).Key2, bind.Key2);
    }
}
