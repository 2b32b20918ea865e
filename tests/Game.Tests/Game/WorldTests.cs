/*
 * Exercises the game scene against a connected server. Before every test the constructor places
 * the user at (10,10) and a monster three cells to the right. The tests check where objects land
 * on the map. They also check how the user's walks are applied at once, sent as Walk packets and
 * then kept or undone by the server's UserLocation reply. Others cover how health and death
 * packets change a monster and how gained experience raises the level. Walk and WaitUntilFree pump
 * the client's frame loop so that each attempt comes after the user's NextActionTime.
 */
using System.Drawing;
using System.Windows.Forms;
using Game.Envir;
using Game.Models;
using Game.Scenes;
using Game.Scenes.Game;
using Shared;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;
using Xunit;

namespace Game.Tests.Game;

/// <summary>
/// The game scene placing what the server sends, and the user's own walks: started at once, sent
/// to the server, kept when the server agrees and undone when it does not.
/// </summary>
[Collection("Client")]
public class WorldTests : ConnectedScene
{
    public WorldTests(StartClientFixture client) : base(client)
    {
        _scene.Process(new StartInformation
        {
            ObjectId = 1, CharacterId = 1, Name = "Ann", Level = 7, Class = MirClass.Warrior, Gender = MirGender.Female,
            MapInfo = client.Map, Location = new Point(10, 10), Direction = MirDirection.Down, Health = 50, Mana = 20, Stats = new Stats(),
        });
        // Id 2 is how the tests find this monster again; its health starts at 30 of 30.
        _scene.Process(new ObjectMonster
        {
            Id = 2, Info = client.Monster, MapInfo = client.Map, Location = new Point(13, 10), Direction = MirDirection.Left, Health = 30, MaxHealth = 30,
        });
    }

    /// <summary>Lets the frame loop run until the user may act again.</summary>
    private void WaitUntilFree() => _client.PumpUntil(() => _client.Envir.DXManager.GameTime >= _scene.User.NextActionTime, _server);

    /// <summary>
    /// Builds a one-step Moving action toward the neighbouring cell and hands it to AttemptAction,
    /// so Right from (10,10) targets (11,10). Waiting first keeps the attempt from being made
    /// before NextActionTime.
    /// </summary>
    private void Walk(MirDirection direction)
    {
        WaitUntilFree();
        _scene.User.AttemptAction(new ActionInformation
        {
            Action = MirAction.Moving, Direction = direction, Location = _scene.User.Location.Move(direction, 1), MapInfo = _client.Map, Steps = 1,
        });
    }

    [Fact]
    public void EnteringTheMapPlacesTheUserAndWhatTheServerSent()
    {
        Assert.Same(_client.Map, _scene.MapControl.MapInfo);
        Assert.Equal(40, _scene.MapControl.MapFormat.Width);
        Assert.Equal(new Point(10, 10), _scene.User.Location);
        // ObjectsRows is indexed x first: the user at (10,10) is in [10, 10] and the monster at
        // (13,10) is in [13, 10].
        Assert.Contains(_scene.User, _scene.MapControl.ObjectsRows[10, 10]);

        MonsterObject boar = Assert.IsType<MonsterObject>(_scene.FindObject(2));
        Assert.Equal("Boar", boar.Name);
        Assert.Contains(boar, _scene.MapControl.ObjectsRows[13, 10]);
        // The living monster's cell blocks movement. After ObjectRemove the same cell no longer
        // blocks.
        Assert.True(_scene.MapControl.IsBlocking(new Point(13, 10)));

        // A spell whose image has no frames stands still instead of starting over and over.
        _scene.Process(new ObjectSpell { Id = 3, MapInfo = _client.Map, Location = new Point(9, 9), Image = SpellImage.PoisonCloud });
        // One pass of the environment lets the spell update before its action is read.
        _client.Envir.Process();
        Assert.Equal(MirAction.Standing, Assert.IsType<SpellObject>(_scene.FindObject(3)).CurrentAction.Action);

        // Leaving view takes it off the map.
        _scene.Process(new ObjectRemove { ObjectId = 2 });
        Assert.Null(_scene.FindObject(2));
        Assert.False(_scene.MapControl.IsBlocking(new Point(13, 10)));
    }

    [Fact]
    public void AConfirmedWalkStaysAndARefusedOneIsUndone()
    {
        Walk(MirDirection.Right);

        // The step is applied locally at once, so the user is at (11,10) before any server answer.
        Assert.Equal(new Point(11, 10), _scene.User.Location);
        _client.PumpUntil(() => _server.Received.OfType<Walk>().Any(), _server);
        Assert.Equal(MirDirection.Right, _server.Received.OfType<Walk>().Single().Direction);

        // No second step goes out before the server has answered the first.
        Walk(MirDirection.Right);
        // The second attempt leaves the user at (11,10) while the first step is still unconfirmed.
        Assert.Equal(new Point(11, 10), _scene.User.Location);

        // A reply naming the cell the user already predicted confirms the step and changes
        // nothing.
        _scene.Process(new UserLocation { Location = new Point(11, 10), Direction = MirDirection.Right });
        Assert.Equal(new Point(11, 10), _scene.User.Location);

        Walk(MirDirection.Up);
        Assert.Equal(new Point(11, 9), _scene.User.Location);

        // The user stands at (11,9) after stepping Up, but the reply names (11,10). The step is
        // undone and the grid must drop the user from [11, 9].
        _scene.Process(new UserLocation { Location = new Point(11, 10), Direction = MirDirection.Up });

        Assert.Equal(new Point(11, 10), _scene.User.Location);
        Assert.Contains(_scene.User, _scene.MapControl.ObjectsRows[11, 10]);
        Assert.Null(_scene.MapControl.ObjectsRows[11, 9]);
    }

    [Fact]
    public void TheButtonHeldStraightAboveTheUserWalksUpAndTheServerConfirmsIt()
    {
        WaitUntilFree();
        MapControl map = _scene.MapControl;
        // Turns cell (10,9) into mouse coordinates. The cell minus StartX/StartY gives the
        // on-screen cell, which is then multiplied by the cell size. Adding 1 puts the point
        // inside that cell rather than on its edge.
        map.MouseLocation = new Point((10 - map.StartX) * GameScene.CellWidth + 1, (9 - map.StartY) * GameScene.CellHeight + 1);
        _client.Envir.DXManager.MouseControl = map;
        map.MapButtons = MouseButtons.Left;

        _client.PumpUntil(() => _server.Received.OfType<Walk>().Any(), _server);
        // The button is released once a Walk has gone out, so only one step is sent.
        map.MapButtons = MouseButtons.None;
        Assert.Equal(MirDirection.Up, _server.Received.OfType<Walk>().Single().Direction);

        _scene.Process(new UserLocation { Location = new Point(10, 9), Direction = MirDirection.Up });
        Assert.Equal(new Point(10, 9), _scene.User.Location);
    }

    [Fact]
    public void AMonsterLosesHealthUntilItDiesAndThenNoLongerBlocks()
    {
        MonsterObject boar = (MonsterObject)_scene.FindObject(2);

        _scene.Process(new ObjectStruck { ObjectId = 2, Location = boar.Location, Direction = MirDirection.Left, AttackerId = 1 });
        _scene.Process(new HealthChanged { ObjectId = 2, Change = -12 });
        // 30 − 12 = 18 after the first hit.
        Assert.Equal(18, boar.Health);

        _scene.Process(new HealthChanged { ObjectId = 2, Change = -40 });
        // A further −40 leaves 0, not −22, so health stops at zero.
        Assert.Equal(0, boar.Health);

        _scene.Process(new ObjectDied { ObjectId = 2, Location = boar.Location, Direction = MirDirection.Left });
        // Death plays out as an action over frames, so the loop is pumped until the current action
        // is Dead before blocking is checked.
        _client.PumpUntil(() => boar.CurrentAction.Action == MirAction.Dead, _server);

        Assert.True(boar.Dead);
        Assert.False(_scene.MapControl.IsBlocking(new Point(13, 10)));
    }

    [Fact]
    public void ExperienceBeyondTheLevelsMaximumRaisesTheLevelAndCarriesTheRest()
    {
        _scene.User.Level = 1;
        _scene.User.Experience = 0;
        _scene.User.MaxExperience = UserObject.GetMaxExperienceForLevel(1);

        // From level 1 with no experience, the gain is the level's maximum plus 30. The maximum is
        // used up by the level-up, 30 carries into level 2, and MaxExperience becomes level 2's
        // maximum.
        _scene.Process(new GainExperience { Amount = UserObject.GetMaxExperienceForLevel(1) + 30 });

        Assert.Equal(2, _scene.User.Level);
        Assert.Equal(30, _scene.User.Experience);
        Assert.Equal(UserObject.GetMaxExperienceForLevel(2), _scene.User.MaxExperience);
    }
}
