using Game.Envir;
using Game.Scenes;
using Shared.Services;
using System.Windows.Forms;

namespace Game;

internal static partial class Program
{
    /// <summary>
    /// Loads the settings, builds the environment and its window, shows the login scene and runs
    /// the frame loop until the window closes; the settings are saved on the way out.
    /// ID=, PASSWORD= and CHARACTER= arguments log straight in and start that character.
    /// </summary>
    static void Run(string[] args)
    {
        var logService = new LogService();
        try
        {
            SettingsService = new SettingsService(logService, "Settings");
            GameSettings settings = SettingsService.GetSetting(nameof(GameSettings), new GameSettings());

            var envir = new GEnvir(new TimeService(), logService, settings);

            var scene = new LoginScene(envir);
            foreach (string arg in args)
            {
                string[] parts = arg.Split('=');
                if (parts.Length != 2) continue;

                switch (parts[0].ToUpperInvariant())
                {
                    case "ID":
                        scene.AutoLoginId = parts[1];
                        break;
                    case "PASSWORD":
                        scene.AutoLoginPassword = parts[1];
                        break;
                    case "CHARACTER":
                        scene.AutoLoginCharacter = parts[1];
                        break;
                }
            }
            envir.DXManager.Scene = scene;

            Form form = (Form)envir.DXManager.RenderControl;
            form.Show();

            while (!form.IsDisposed && form.Visible)
            {
                Application.DoEvents();
                if (form.IsDisposed) break;

                envir.Process();
            }

            SettingsService.SetSetting(nameof(GameSettings), settings);
            SettingsService.SaveSettings();

            envir.StopPlay();
        }
        catch (Exception ex)
        {
            WriteCrashLog(ex);
            throw;
        }
    }
}
