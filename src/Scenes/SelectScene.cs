/*
 * Runs the character-selection screen. It builds a full-screen background with a title, an
 * animated preview of the selected character, the list and creation windows, and the create and
 * delete buttons. Choosing a character goes through SelectedInfo, whose setter raises a property
 * change that OnPropertyChanged turns into preview frame indices. The Process overloads take
 * server packets: they refresh the list and slot label, report results in message boxes, and on
 * logout or a successful start swap the manager's scene and dispose this one. StartAttempted
 * blocks repeat starts until a StartGameResponse clears it.
 */
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Enums;
using DXLibrary.Envir;
using Game.Envir;
using Game.Scenes.Game;
using Game.Scenes.Select;
using Shared.Enums;
using Shared.Network.Game;
using Shared.Network.Server;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Game.Scenes;

public class SelectScene : DXSceneControl
{
    /// <summary>
    /// Shared client environment, used here for image libraries, sound, the character list, server
    /// time, the outgoing packet queue and the connection.
    /// </summary>
    public GEnvir Envir { get; }

    #region Interface

    public DXImageControl Background { get; set; }
    public CharacterListWindow CharacterListWindow { get; set; }
    public CreateCharacterWindow CreateCharacterWindow { get; set; }
    public DXButtonControl CreateButton;
    public DXButtonControl DeleteButton;

    #endregion

    #region Displayed Character Display

    /// <summary>
    /// The body animation plays 16 frames from a StartIndex chosen by class and gender; the effect
    /// display is an overlay drawn over it for some classes.
    /// </summary>
    public DXAnimatedControl CharacterDisplay { get; set; }
    public DXAnimatedControl CharacterEffectDisplay { get; set; }

    #endregion

    #region Properties

    /// <summary>
    /// Assigning goes through SetProperty, which raises the change notification that
    /// OnPropertyChanged uses to redraw the preview.
    /// </summary>
    public Shared.Models.SelectCharacterInfo SelectedInfo
    {
        get { return _SelectedInfo; }
        set { SetProperty(ref _SelectedInfo, value); }
    }
    private Shared.Models.SelectCharacterInfo _SelectedInfo;

    /// <summary>
    /// Cleared when a StartGameResponse arrives. While it is true, CanStart is false, so Enter and
    /// the ban-expiry callbacks cannot send a second start.
    /// </summary>
    public bool StartAttempted { get; set; }

    public bool CanStart => SelectedInfo != null && !StartAttempted;
    public bool CanDelete => SelectedInfo != null;

    /// <summary>
    /// When it holds a character name, UpdateCharacters selects the character with that name
    /// (ignoring case) and starts the game once, then empties it. If no name matches, it is kept
    /// and tried again on the next list update.
    /// </summary>
    public string AutoCharacterId { get; set; }
    #endregion


    public SelectScene(GEnvir envir) : base(envir.DXManager)
    {
        Envir = envir;

        Background = new DXImageControl(this)
        {
            WidthPercent = 1F,
            HeightPercent = 1F,
            Index = 20,
            Library = Envir.GetLibrary(DXImageFile.Interface3),
        };

        var titleLabel = new DXLabelControl(Background)
        {
            XPercent = 0.5F,
            XPivot = 0.5F,
            Y = 58,
            FontSize = 20F,
            TranslationKey = LanguageKey.CharacterSelection,
            FontColour = Color.Cornsilk
        };

        // Hidden until a character is selected; 16 frames at 100 ms each make a 1.6 second loop.
        CharacterDisplay = new DXAnimatedControl(Background)
        {
            XPercent = 0.25F,
            YPercent = 0.5F,
            Library = Envir.GetLibrary(DXImageFile.Interface3),
            FrameCount = 16,
            Loop = true,
            FrameInterval = TimeSpan.FromMilliseconds(100),
            IsVisible = false
        };

        // The overlay copies the body display's placement and timing so the two line up. It is
        // then made blended and takes no mouse input.
        CharacterEffectDisplay = new DXAnimatedControl(Background);
        CharacterEffectDisplay.CopyFrom(CharacterDisplay);
        CharacterEffectDisplay.IsVisible = false;
        CharacterEffectDisplay.Blend = true;
        CharacterEffectDisplay.IsInteractable = false;

        CharacterListWindow = new CharacterListWindow(this);
        CreateCharacterWindow = new CreateCharacterWindow(this);

        CreateButton = new DXButtonControl(Background)
        {
            XPercent = 0.25F,
            XPivot = 0.5F,
            YPercent = 1F,
            YPivot = 1F,
            Y = -13,
            Width = 180,
            Height = 25,
            LabelTranslationKey = LanguageKey.CreateCharacterSelection
        };

        // The list interface comes back through ShowSelectInterface when a CreateCharacterResponse
        // reports Success.
        CreateButton.MouseClick += (o, e) =>
        {
            HideSelectInterface();
            CreateCharacterWindow.Show();
        };

        // Copies the create button's size and bottom anchoring, then mirrors it to three quarters
        // of the width. It stays hidden until UpdateUI sees a selection.
        DeleteButton = new DXButtonControl(Background);
        DeleteButton.CopyFrom(CreateButton);
        DeleteButton.XPercent = 0.75F;
        DeleteButton.LabelTranslationKey = LanguageKey.DeleteCharacterSelection;
        DeleteButton.IsVisible = false;

        DeleteButton.MouseClick += DeleteButtonOnMouseClick;

        // Runs last because it fills CharacterListWindow.CharacterList, which must already exist.
        UpdateCharacters();
        Envir.PlaySound(SoundFile.BGM42_Yui_Character, Enums.SoundType.MusicLoop);
    }

    /// <summary>
    /// Asks for confirmation before deleting and keeps the Yes button disabled for a 10 second
    /// countdown.
    /// </summary>
    private void DeleteButtonOnMouseClick(object sender, MouseEventArgs e)
    {
        // The selection is captured in a local, so the Yes action and the countdown text keep the
        // character that was clicked even if the selection changes while the box is open.
        var character = SelectedInfo;

        if (character == null) return;

        var messageBox = new DXMessageBoxControl(this, LanguageKey.DeleteCharacterSelection, LanguageKey.DeleteCharacter,
            DXMessageButton.YesNo)
        {
            YesAction = () => Envir.Enqueue(new DeleteCharacter { Id = character.Id })
        };
        
        messageBox.Message.TranslationParameters = [character.Name, 10];
        messageBox.YesButton.IsEnabled = false;
        // The deadline is 10 seconds of server time from the click; the message starts by showing
        // 10.
        var expiry = Envir.ServerTime.AddSeconds(10);
        
        // Called repeatedly while the box is open and updates the countdown text until the
        // deadline passes.
        messageBox.ProcessAction = () =>
        {
            if (Envir.ServerTime > expiry)
            {
                // After the deadline, Yes is enabled, the callback removes itself by nulling
                // ProcessAction, and the text switches to the accept message.
                messageBox.YesButton.IsEnabled = true;
                messageBox.ProcessAction = null;
                messageBox.Message.TranslationKey = LanguageKey.DeleteCharacterAccept;
            }
            else
            {
                // Seconds left before the deadline, measured against the manager's game time and
                // truncated by the int cast; for example, 9.7 seconds left shows 9.
                var duration = expiry - base.Manager.GameTime;
                messageBox.Message.TranslationParameters = [character.Name, (int)duration.TotalSeconds];
            }
        };
    }

    public override void Process()
    {
        base.Process();

        // Empties the logged exceptions every frame, appending each one's text to ErrorLog.txt in
        // the working directory until the count reaches zero.
        while (Envir.LogService.ExceptionCount > 0)
        {
            Envir.LogService.TryGetException(out var exception);
            System.IO.File.AppendAllText(".\\ErrorLog.txt", exception.ToString());
        }
    }

    public override void OnKeyPress(KeyPressEventArgs e)
    {
        base.OnKeyPress(e);

        if (e.Handled) return;

        // Enter starts the selected character only when CanStart allows it. It is marked handled
        // either way.
        if (e.KeyChar == '\r')
        {
            if (CanStart)
            {
                CharacterListWindow.StartGame();
            }
            
            e.Handled = true;
        }
    }

    /// <summary>
    /// Maps the selection to frame ranges: Warrior 40 or 60, Wizard 80 or 100, Taoist 120 or 140,
    /// Assassin 200 or 220, for male and female. Only Wizards show the overlay, at 160 or 180.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(SelectedInfo):
            {
                // With no selection, both displays are hidden and the switch is left.
                if (SelectedInfo == null)
                {
                    CharacterDisplay.IsVisible = false;
                    CharacterEffectDisplay.IsVisible = false;
                    break;
                }

                CharacterDisplay.IsVisible = true;

                // Sharing the body's AnimationStart keeps the overlay frames in step with the body
                // frames.
                CharacterEffectDisplay.AnimationStart = CharacterDisplay.AnimationStart;
                // A class or gender not listed leaves StartIndex and overlay visibility as they
                // were before.
                switch (SelectedInfo.Class)
                {
                    case MirClass.Warrior:
                        if (SelectedInfo.Gender == MirGender.Male)
                        {
                            CharacterDisplay.StartIndex = 40;
                            CharacterEffectDisplay.IsVisible = false;
                            break;
                        }

                        if (SelectedInfo.Gender == MirGender.Female)
                        {
                            CharacterDisplay.StartIndex = 60;
                            CharacterEffectDisplay.IsVisible = false;
                            break;
                        }
                        break;
                    case MirClass.Wizard:
                        if (SelectedInfo.Gender == MirGender.Male)
                        {
                            CharacterDisplay.StartIndex = 80;
                            CharacterEffectDisplay.StartIndex = 160;
                            CharacterEffectDisplay.IsVisible = true;
                            break;
                        }
                        if (SelectedInfo.Gender == MirGender.Female)
                        {
                            CharacterDisplay.StartIndex = 100;
                            CharacterEffectDisplay.StartIndex = 180;
                            CharacterEffectDisplay.IsVisible = true;
                            break;
                        }
                        break;
                    case MirClass.Taoist:
                        if (SelectedInfo.Gender == MirGender.Male)
                        {
                            CharacterDisplay.StartIndex = 120;
                            CharacterEffectDisplay.IsVisible = false;
                            break;
                        }
                        if (SelectedInfo.Gender == MirGender.Female)
                        {
                            CharacterDisplay.StartIndex = 140;
                            CharacterEffectDisplay.IsVisible = false;
                            break;
                        }
                        break;
                    case MirClass.Assassin:
                        if (SelectedInfo.Gender == MirGender.Male)
                        {
                            CharacterDisplay.StartIndex = 200;
                            CharacterEffectDisplay.IsVisible = false;
                            break;
                        }
                        if (SelectedInfo.Gender == MirGender.Female)
                        {
                            CharacterDisplay.StartIndex = 220;
                            CharacterEffectDisplay.IsVisible = false;
                            break;
                        }
                        break;
                }

                break;
            }
        }
    }

    /// <summary>
    /// Hides the list, its start button and the delete button together while the creation window is
    /// in use.
    /// </summary>
    public void HideSelectInterface()
    {
        CharacterListWindow.IsVisible = false;
        CharacterListWindow.StartButton.IsVisible = false;
        DeleteButton.IsVisible = false;
    }
    public void ShowSelectInterface()
    {
        CharacterListWindow.IsVisible = true;
        CharacterListWindow.StartButton.IsVisible = true;
        DeleteButton.IsVisible = true;
    }

    /// <summary>
    /// Start is enabled only with a selection and no start pending; delete is shown only with a
    /// selection.
    /// </summary>
    public void UpdateUI()
    {
        CharacterListWindow.StartButton.IsEnabled = CanStart;
        DeleteButton.IsVisible = CanDelete;
    }

    /// <summary>
    /// Rebuilds the list from Envir.Characters and tries to keep the current selection.
    /// </summary>
    public void UpdateCharacters()
    {
        Shared.Models.SelectCharacterInfo oldInfo = SelectedInfo;
        
        CharacterListWindow.CharacterList.ClearItems();
        CharacterListWindow.CharacterList.AddItems(Envir.Characters);

        // A selection that is no longer in the list falls back to the first character, or to null
        // when the list is empty.
        if (oldInfo == null || !Envir.Characters.Contains(oldInfo))
        {
            oldInfo = Envir.Characters.FirstOrDefault();
        }

        CharacterListWindow.CharacterList.SelectedItem = oldInfo;
        if (!string.IsNullOrEmpty(AutoCharacterId))
        {
            // Compares names ordinally and ignores case, so "bob" matches "Bob".
            var character = Envir.Characters.FirstOrDefault(x => string.Compare(x.Name, AutoCharacterId, StringComparison.OrdinalIgnoreCase) == 0);
            if (character != null)
            {
                CharacterListWindow.CharacterList.SelectedItem = character;
                CharacterListWindow.StartGame();
                // Clearing the name stops later list updates from starting the game again.
                AutoCharacterId = string.Empty;
                CharacterListWindow.CharacterLimitLabel.TranslationParameters = [Envir.Characters.Count, Envir.MaxCharacters];
            }
        }
    }

    /// <summary>
    /// Stops the selection music, switches to a new login scene, then disposes this scene and
    /// forces a garbage collection.
    /// </summary>
    public void Process(SelectLogout p)
    {
        Envir.StopSound(SoundFile.BGM42_Yui_Character);
        Manager.Scene = new LoginScene(Envir);
        
        Dispose();
        GC.Collect();
    }
    
    /// <summary>
    /// Refreshes the list and sets the slot label's parameters to the character count and the
    /// maximum, for example 3 and 4.
    /// </summary>
    public void Process(CharacterList p)
    {
        UpdateCharacters();
        CharacterListWindow.CharacterLimitLabel.TranslationParameters = [Envir.Characters.Count, Envir.MaxCharacters];
    }
          
    /// <summary>
    /// Handled the same way as CharacterList: refreshes the list and the count and maximum shown on
    /// the slot label.
    /// </summary>
    public void Process(SelectUpdate p)
    {
        UpdateCharacters();
        CharacterListWindow.CharacterLimitLabel.TranslationParameters = [Envir.Characters.Count, Envir.MaxCharacters];
    }

    /// <summary>
    /// Only the maximum changes here; the label reuses the current character count.
    /// </summary>
    public void Process(CharacterSlotChanged p)
    {
        Envir.MaxCharacters = p.MaxCharacters;
        CharacterListWindow.CharacterLimitLabel.TranslationParameters = [Envir.Characters.Count, Envir.MaxCharacters];
    }

    /// <summary>
    /// CreateAttempted is cleared before the result is checked, so the creation window is usable
    /// again whatever the outcome.
    /// </summary>
    public void Process(CreateCharacterResponse p)
    {
        CreateCharacterWindow.CreateAttempted = false;
        CreateCharacterWindow.UpdateUI();
        
        // Each error shows a box and returns, leaving the creation window open. The two
        // name-length errors also put focus back in the name box.
        switch (p.Result)
        {
            case CreateCharacterResult.AlreadyExists: //Character already exists.
                new DXMessageBoxControl(this, LanguageKey.CreateCharacter, LanguageKey.CharacterExist, DXMessageButton.Ok);
                return;
            case CreateCharacterResult.MaxCharacters: //Maximum number of characters reached.
                new DXMessageBoxControl(this, LanguageKey.CreateCharacter, LanguageKey.MaxCharacters, DXMessageButton.Ok);
                return;
            case CreateCharacterResult.InvalidInput: //The characterName cannot contain any special characters.
                new DXMessageBoxControl(this, LanguageKey.CreateCharacter, LanguageKey.InvalidInput, DXMessageButton.Ok);
                return;
            case CreateCharacterResult.TooShort: //Character Name too short.
                new DXMessageBoxControl(this, LanguageKey.CreateCharacter, LanguageKey.TooShort, DXMessageButton.Ok);
                CreateCharacterWindow.NameTextBox.SetFocus();
                return;
            case CreateCharacterResult.TooLong: //Character Name too Long.
                new DXMessageBoxControl(this, LanguageKey.CreateCharacter, LanguageKey.TooLong, DXMessageButton.Ok);
                CreateCharacterWindow.NameTextBox.SetFocus();
                return;
            case CreateCharacterResult.InvalidCharacter: //Character does not exist.
                new DXMessageBoxControl(this, LanguageKey.CreateCharacter, LanguageKey.InvalidCharacter, DXMessageButton.Ok);
                return;
            // On Success the form is cleared and the list interface is shown again.
            case CreateCharacterResult.Success: //Success! Character has been created
                CreateCharacterWindow.Clear();
                ShowSelectInterface();
                break;          
        }
    }

    /// <summary>
    /// Only reports the outcome in a box; a result not listed here shows nothing.
    /// </summary>
    public void Process(DeleteCharacterResponse p)
    {
        switch (p.Result)
        {
            case DeleteCharacterResult.DoesNotExist: //CharacterResult Does not Exist.
                new DXMessageBoxControl(this, LanguageKey.DeleteCharacterSelection, LanguageKey.NotExist, DXMessageButton.Ok);
                return;
            case DeleteCharacterResult.TempDeleted: //Your character has been temporarily deleted.
                new DXMessageBoxControl(this, LanguageKey.DeleteCharacterSelection, LanguageKey.TempDel, DXMessageButton.Ok);
                return;
            case DeleteCharacterResult.NotInStory: //Your character is not in this Story.
                new DXMessageBoxControl(this, LanguageKey.DeleteCharacterSelection, LanguageKey.NotInStory, DXMessageButton.Ok);
                return;
            case DeleteCharacterResult.Success: //Character Deleted.
                new DXMessageBoxControl(this, LanguageKey.DeleteCharacterSelection, LanguageKey.Deleted, DXMessageButton.Ok);
                return;
            case DeleteCharacterResult.InvalidCharacter:
                new DXMessageBoxControl(this, LanguageKey.DeleteCharacterSelection, LanguageKey.InvalidCharacter, DXMessageButton.Ok);
                return;
        }
    }

    /// <summary>
    /// Clears the pending start and runs UpdateUI before the result is checked, so the start button
    /// is re-enabled for every result.
    /// </summary>
    public virtual void Process(StartGameResponse p)
    {
        StartAttempted = false;
        UpdateUI();

        switch (p.Result)
        {
            case StartGameResult.NoCharacter: //Character not found.
                new DXMessageBoxControl(this, LanguageKey.StartGame, LanguageKey.NoCharacter, DXMessageButton.Ok);
                break;
            case StartGameResult.NotInStory: //You do not have a character in this Story.
                new DXMessageBoxControl(this, LanguageKey.StartGame, LanguageKey.TempDel, DXMessageButton.Ok);
                break;
            case StartGameResult.DisconnectedUser: //You have been disconnected.
                new DXMessageBoxControl(this, LanguageKey.StartGame, LanguageKey.DisconnectedUser, DXMessageButton.Ok);
                break;
            case StartGameResult.Banned:
                {
                    var message = new DXMessageBoxControl(this, LanguageKey.StartGame, LanguageKey.Banned, DXMessageButton.Ok);

                    // The remaining ban is shown as whole hours from TotalHours plus the minute
                    // and second parts; for example, 26 h 5 m 3 s shows as 26, 5, 3.
                    var duration = p.Time - Envir.ServerTime;

                    message.Message.TranslationParameters = [Math.Floor(duration.TotalHours), duration.Minutes, duration.Seconds];

                    // Updates the countdown every tick. Once server time passes the ban end, it
                    // retries the start if CanStart allows it and closes the box.
                    message.ProcessAction = () =>
                    {
                        if (Envir.ServerTime > p.Time)
                        {
                            if(CanStart) CharacterListWindow.StartGame();
                            message.Dispose();
                            return;
                        }

                        duration = p.Time - Envir.ServerTime;

                        message.Message.TranslationParameters = [Math.Floor(duration.TotalHours), duration.Minutes, duration.Seconds];
                    };
                    break;
                }
            case StartGameResult.BannedPermanently:
                {
                    var message = new DXMessageBoxControl(this, LanguageKey.StartGame, LanguageKey.BannedPermanently,
                        DXMessageButton.YesNo);

                    // Yes starts again through StartGame(true), and the box is closed only when
                    // CanStart allows that start.
                    message.YesButton.MouseClick += (o, e) =>
                    {
                        if (CanStart)
                        {
                            CharacterListWindow.StartGame(true);
                            message.Dispose();
                        }
                    };
                    break;
                }
            case StartGameResult.BannedWithReason:
                {
                    // Works like the timed ban, but the text also receives the reason and the ban
                    // end time before the countdown values.
                    var message = new DXMessageBoxControl(this, LanguageKey.StartGame, LanguageKey.BannedWithReason, DXMessageButton.Ok);

                    var duration = p.Time - Envir.ServerTime;

                    message.Message.TranslationParameters = [p.Message, p.Time, Math.Floor(duration.TotalHours), duration.Minutes, duration.Seconds];

                    message.ProcessAction = () =>
                    {
                        if (Envir.ServerTime > p.Time)
                        {
                            if (CanStart) CharacterListWindow.StartGame();
                            message.Dispose();
                            return;
                        }

                        duration = p.Time - Envir.ServerTime;

                        message.Message.TranslationParameters = [p.Message, p.Time, Math.Floor(duration.TotalHours), duration.Minutes, duration.Seconds];
                    };
                    break;
                }
            case StartGameResult.NotConnected: //You are not connected to the Login Server.
                new DXMessageBoxControl(this, LanguageKey.StartGame, LanguageKey.NotConnected, DXMessageButton.Ok);
                break;
            // Stops the selection music, switches the manager to a new game scene and disposes
            // this scene.
            case StartGameResult.Success: //Starting Game..
                Envir.StopSound(SoundFile.BGM42_Yui_Character);
                Manager.Scene = new GameScene(Envir);
                Dispose();
                break;
        }
    }

    /// <summary>
    /// Adds the connection's ping, formatted with thousands separators (1234 becomes "1,234"), but
    /// only while a connection exists.
    /// </summary>
    public override string UpdateDebugLabel()
    {
        var text = base.UpdateDebugLabel();
        
        if (Envir.Connection != null)
           text += $"\nPing: {Envir.Connection.Ping:#,##0}";
        
        return text;
    }
}
