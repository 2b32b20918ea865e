/*
 * Plays the server side of the client's login by hand: each test's constructor resets the shared
 * fixture, opens a loopback listener whose port goes into the settings, installs a LoginScene, and
 * pumps frames until the scene has connected and the test has accepted that socket as an
 * AccountServer. Tests then fill the login form or the scene's auto-login fields and pump the
 * client and the server end together until the scene changes or an expected packet arrives.
 * AccountServer answers Login and CreateCharacter with a CharacterList followed by a response, and
 * keeps its list across calls.
 */
using System.Net.Sockets;
using Game.Scenes;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;
using Xunit;

namespace Game.Tests.Game;

/// <summary>
/// The login scene connects to Settings.IPAddress:Port, logs in and moves on to the character
/// select, where a character is created; the server end is played by the test.
/// </summary>
[Collection("Client")]
public class LoginTests : IDisposable
{
    /// <summary>One account ("ann@test", password "right") holding the characters made so far.</summary>
    private sealed class AccountServer(TcpClient client) : ServerEnd(client)
    {
        /// <summary>
        /// Starts with one level-7 wizard with Id 1. The same list object goes into every
        /// CharacterList sent, so characters added later appear in each following list.
        /// </summary>
        public List<SelectCharacterInfo> Characters { get; } = [new() { Id = 1, Name = "Ann", Class = MirClass.Wizard, Level = 7 }];

        public void Process(Login p)
        {
            // Either field being wrong fails the login. A known address with a wrong password gets
            // WrongPassword; any other failure gets AccountNotExists.
            if (p.EMailAddress != "ann@test" || p.Password != "right")
            {
                Enqueue(new LoginResponse { Result = p.EMailAddress == "ann@test" ? LoginResult.WrongPassword : LoginResult.AccountNotExists });
                return;
            }

            // The list is queued ahead of the success response, so the client has it by the time
            // it handles success.
            Enqueue(new CharacterList { Characters = Characters, MaxCharacters = 4 });
            Enqueue(new LoginResponse { Result = LoginResult.Success });
        }

        public void Process(CreateCharacter p)
        {
            // The Id is derived from the count: with only Ann present, "Bran" gets Id 2.
            Characters.Add(new SelectCharacterInfo { Id = Characters.Count + 1, Name = p.Name, Class = p.Class, Gender = p.Gender, Level = 1 });
            // The whole list is sent again; MaxCharacters 4 with two characters gives the [2, 4]
            // limit-label parameters asserted below.
            Enqueue(new CharacterList { Characters = Characters, MaxCharacters = 4 });
            Enqueue(new CreateCharacterResponse { Result = CreateCharacterResult.Success });
        }
    }

    private readonly StartClientFixture _client;
    private readonly TcpListener _listener;
    private readonly LoginScene _scene;
    private AccountServer _server;

    public LoginTests(StartClientFixture client)
    {
        _client = client;
        client.Reset();
        // Listen binds port 0 and writes the chosen port into the settings before the scene
        // exists, so the scene connects to this listener.
        _listener = ServerEnd.Listen(client.Settings);
        _scene = new LoginScene(client.Envir);
        client.Envir.DXManager.Scene = _scene;

        // The scene connects by itself; the server end is made once the client is in.
        client.PumpUntil(() =>
        {
            // Pending is checked first so that AcceptTcpClient never blocks the frame loop, and
            // the server end is made only once.
            if (_server == null && _listener.Pending()) _server = new AccountServer(_listener.AcceptTcpClient());
            return _server != null && client.Envir.Connection != null;
        });
    }

    public void Dispose()
    {
        _listener.Stop();
        _client.Reset();
        // _server stays null if the constructor timed out before the client connected.
        _server?.Client.Dispose();
    }

    private void LogIn(string password)
    {
        _scene.LoginWindow.EMailTextBox.Text = "ann@test";
        _scene.LoginWindow.PasswordTextBox.Text = password;
        _scene.LoginWindow.LoginButton.InvokeMouseClick();
    }

    [Fact]
    public void AWrongPasswordKeepsTheFormAndTheRightOneShowsTheCharacterList()
    {
        LogIn("wrong");
        // The flag is set as soon as the button is clicked; the wait below ends when the response
        // clears it.
        Assert.True(_scene.LoginWindow.LoginAttempted);
        // Passing _server makes each frame also process the server end, which is how the queued
        // LoginResponse is sent.
        _client.PumpUntil(() => !_scene.LoginWindow.LoginAttempted, _server);

        // After WrongPassword the scene stays in place and the button is enabled again for another
        // try.
        Assert.Same(_scene, _client.Envir.DXManager.Scene);
        Assert.True(_scene.LoginWindow.LoginButton.IsEnabled);

        LogIn("right");
        _client.PumpUntil(() => _client.Envir.DXManager.Scene is SelectScene, _server);

        var select = (SelectScene)_client.Envir.DXManager.Scene;
        Assert.Equal("ann@test", _client.Envir.LoginID);
        Assert.Equal(["Ann"], select.CharacterListWindow.CharacterList.Items.Select(x => x.Name));
        Assert.Equal("Ann", select.SelectedInfo.Name);
    }

    [Fact]
    public void ACreatedCharacterJoinsTheList()
    {
        LogIn("right");
        _client.PumpUntil(() => _client.Envir.DXManager.Scene is SelectScene, _server);
        var select = (SelectScene)_client.Envir.DXManager.Scene;

        select.CreateButton.InvokeMouseClick();
        select.CreateCharacterWindow.NameTextBox.Text = "Bran";
        select.CreateCharacterWindow.ConfirmButton.InvokeMouseClick();

        _client.PumpUntil(() => select.CharacterListWindow.CharacterList.Items.Count() == 2, _server);

        CreateCharacter sent = _server.Received.OfType<CreateCharacter>().Single();
        Assert.Equal("Bran", sent.Name);
        Assert.Contains(_client.Envir.Characters, x => x.Name == "Bran");
        // The parameters are the character count and MaxCharacters: two characters out of four.
        Assert.Equal([2, 4], select.CharacterListWindow.CharacterLimitLabel.TranslationParameters);
        Assert.True(select.CharacterListWindow.IsVisible);
    }

    [Fact]
    public void AnAutomaticLoginStartsTheNamedCharacter()
    {
        // As a reconnect (or ID= PASSWORD= CHARACTER= on the command line) sets it up.
        _scene.AutoLoginId = "ann@test";
        _scene.AutoLoginPassword = "right";
        // Differs from "Ann" only in case, yet StartGame is expected with Ann's Id 1, so the name
        // match ignores case.
        _scene.AutoLoginCharacter = "ann";

        // No LogIn call: the auto-login fields alone make the scene log in and start the named
        // character.
        _client.PumpUntil(() => _server.Received.OfType<StartGame>().Any(), _server);

        Assert.Equal(1, _server.Received.OfType<StartGame>().Single().Id);
        // The server end never answers StartGame, so the scene remains the character select.
        Assert.IsType<SelectScene>(_client.Envir.DXManager.Scene);
    }
}
