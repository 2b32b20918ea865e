using DXLibrary.Controls;
using DXLibrary.Enums;
using Game.Envir;
using Game.Scenes.Login;
using Shared.Enums;
using Shared.Network.Game;
using Shared.Network.Server;
using System.Net.Sockets;

namespace Game.Scenes;

/// <summary>
/// The first scene: connects to the server at Settings.IPAddress:Settings.Port (again every few
/// seconds while it is down), takes the account and password, and on a good login moves on to the
/// character select. A reconnect fills AutoLoginId/AutoLoginPassword/AutoLoginCharacter to log
/// straight back in and restart that character.
/// </summary>
public class LoginScene : DXSceneControl
{
    public GEnvir Envir { get; }

    public LoginWindow LoginWindow { get; }
    public ResetPasswordKeyRequestWindow ResetPasswordKeyRequestWindow { get; }
    public ResetPasswordWindow ResetPasswordWindow { get; }

    public string AutoLoginId { get; set; }
    public string AutoLoginPassword { get; set; }
    public string AutoLoginCharacter { get; set; }

    private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(3);
    private DateTime _connectTime;
    private TcpClient _connecting;

    public LoginScene(GEnvir envir) : base(envir.DXManager)
    {
        Envir = envir;

        LoginWindow = new LoginWindow(this);
        ResetPasswordKeyRequestWindow = new ResetPasswordKeyRequestWindow(this);
        ResetPasswordWindow = new ResetPasswordWindow(this);
    }

    public override void Process()
    {
        base.Process();

        if (Envir.Connection == null)
            Connect();
        else if (!string.IsNullOrEmpty(AutoLoginId) && !LoginWindow.LoginAttempted)
            LoginWindow.Login(AutoLoginId, AutoLoginPassword);

        LoginWindow.UpdateUI();
    }

    /// <summary>
    /// Starts a connection when none is pending and the retry delay has passed; the connection is
    /// handed to a GConnection once the socket is up.
    /// </summary>
    private void Connect()
    {
        // The connect callback may drop a failed attempt meanwhile, so it is read once.
        TcpClient connecting = _connecting;
        if (connecting != null)
        {
            if (!connecting.Connected) return;

            Envir.Connection = new GConnection(Envir, connecting);
            _connecting = null;
            return;
        }

        if (Manager.GameTime < _connectTime) return;
        _connectTime = Manager.GameTime.Add(ReconnectDelay);

        var client = new TcpClient();
        _connecting = client;
        try
        {
            client.BeginConnect(Envir.Settings.IPAddress, Envir.Settings.Port, result =>
            {
                try { client.EndConnect(result); }
                catch (Exception)
                {
                    // Refused or unreachable: drop it so the next try starts after the delay.
                    client.Close();
                    if (_connecting == client) _connecting = null;
                }
            }, null);
        }
        catch (Exception ex)
        {
            Envir.LogService.AddException(ex);
            _connecting = null;
        }
    }

    public void Process(LoginResponse p)
    {
        LoginWindow.LoginAttempted = false;

        switch (p.Result)
        {
            case LoginResult.Success:
                Envir.LoginID = LoginWindow.SentEMailAddress;
                Envir.Password = LoginWindow.SentPassword;

                // Remembered details are kept in the settings, forgotten ones wiped.
                Envir.Settings.RememberDetails = LoginWindow.RememberCheckBox.Checked;
                Envir.Settings.EMailAddress = Envir.Settings.RememberDetails ? Envir.LoginID : string.Empty;
                Envir.Settings.Password = Envir.Settings.RememberDetails ? Envir.Password : string.Empty;

                var select = new SelectScene(Envir) { AutoCharacterId = AutoLoginCharacter };
                Manager.Scene = select;
                // The list was filled before the scene existed; the auto start needs it again.
                select.UpdateCharacters();
                Dispose();
                return;
            case LoginResult.AccountNotExists:
                ShowError(LanguageKey.AccountNotExists);
                LoginWindow.EMailTextBox.SetFocus();
                break;
            case LoginResult.WrongPassword:
                ShowError(LanguageKey.WrongPassword);
                LoginWindow.PasswordTextBox.SetFocus();
                break;
            case LoginResult.AlreadyLoggedIn:
                ShowError(LanguageKey.AlreadyLoggedIn);
                break;
            case LoginResult.Banned:
                var box = ShowError(LanguageKey.Banned);
                box.Message.TranslationParameters = [Math.Floor(p.Duration.TotalHours), p.Duration.Minutes, p.Duration.Seconds];
                break;
        }

        // A failed automatic login falls back to the form.
        AutoLoginId = null;
    }

    public void Process(RequestPasswordResetResponse p)
    {
        ResetPasswordKeyRequestWindow.RequestAttempted = false;

        switch (p.Result)
        {
            case PasswordResetResult.Success:
                ResetPasswordKeyRequestWindow.Hide();
                ResetPasswordWindow.Show();
                ShowMessage(LanguageKey.ResetPasswordKeySent);
                break;
            case PasswordResetResult.AccountNotExists:
                ShowError(LanguageKey.AccountNotExists);
                break;
        }
    }

    public void Process(ResetPasswordResponse p)
    {
        ResetPasswordWindow.ResetAttempted = false;
        ResetPasswordWindow.UpdateUI();

        switch (p.Result)
        {
            case PasswordResetResult.Success:
                ResetPasswordWindow.Clear();
                LoginWindow.Show();
                ShowMessage(LanguageKey.PasswordChanged);
                break;
            case PasswordResetResult.KeyNotValid:
                ShowError(LanguageKey.ResetPasswordKeyNotValid);
                break;
        }
    }

    private DXMessageBoxControl ShowError(LanguageKey message) => new(this, LanguageKey.Error, message, DXMessageButton.Ok);

    private DXMessageBoxControl ShowMessage(LanguageKey message) => new(this, LanguageKey.ResetPassword, message, DXMessageButton.Ok);
}
