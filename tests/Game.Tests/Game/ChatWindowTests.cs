/*
 * Checks ChatTabControl.GetMessage: input is trimmed, Group mode adds its prefix, lines typed with
 * their own prefix are left as they are, and blank input gives null.
 */
using Game.Enums;
using Game.Scenes.Game;
using Xunit;

namespace Game.Tests.Game;

public class ChatWindowTests
{
    [Fact]
    public void LinesGetTheModePrefixUnlessTypedWithOne()
    {
        Assert.Equal("hello", ChatTabControl.GetMessage(ChatMode.Normal, "  hello "));
        Assert.Equal("!!ready?", ChatTabControl.GetMessage(ChatMode.Group, "ready?"));
        Assert.Equal("/Ann hi", ChatTabControl.GetMessage(ChatMode.Guild, "/Ann hi"));
        Assert.Equal("@GoTo Ann", ChatTabControl.GetMessage(ChatMode.Shout, "@GoTo Ann"));
        Assert.Null(ChatTabControl.GetMessage(ChatMode.Shout, "   "));
    }
}
