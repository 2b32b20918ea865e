/*
 * The character-select window lists the account's characters, copies the list's selection into the
 * scene, and sends the player's requests to the game. Picking a row raises PropertyChanged on the
 * list, which stores that item in Scene.SelectedInfo and refreshes the scene's UI. The OK button
 * then calls StartGame, which records the attempt and enqueues a StartGame message carrying the
 * selected character's Id. The usual close button is hidden and replaced by a copy that enqueues a
 * Logout message instead of closing the window.
 */
using System.ComponentModel;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;

namespace Game.Scenes.Select;

public class CharacterListWindow : DXWindowControl
{
    public DXButtonControl StartButton;
    public DXLabelControl CharacterLimitLabel;

    public SelectScene Scene { get; }
    public DXListBoxControl<SelectCharacterInfo> CharacterList { get; }

    public CharacterListWindow(SelectScene scene) : base(scene)
    {
        Scene = scene;
        
        Title.TranslationKey = LanguageKey.SelectCharacter;

        Footer.Height = 40;
        
        Width = 415;
        Height = 550;

        XPercent = 0.7f;
        XPivot = 0.5f;

        CanMove = false;
        
        //Closebutton
        DXButtonControl logoutButton = new DXButtonControl(this);
        // The copy takes on the close button's look and position. The original is hidden below, so
        // clicking the corner button logs out rather than closing the window.
        logoutButton.CopyFrom(CloseButton);
        logoutButton.MouseClick += (_, _) =>
        {
            Scene.Envir.Enqueue(new Logout());
            return;
            
        };
        CloseButton.IsVisible = false;

        // The parameter array is filled once, here, so the label shows the character count as it
        // was when the window was built.
        CharacterLimitLabel = new DXLabelControl(ClientArea)
        {
            XPercent = 1,
            XPivot = 1,
            X = -10,
            
            Height = 25,
            TextYPercent = 0.5f,
            TextYPivot = 0.5f,
            
            Y = 10,
            
            TranslationKey = LanguageKey.SelectCharacterLimit,
            TranslationParameters = new object[] { scene.Envir.Characters.Count, scene.Envir.MaxCharacters },
        };

        // The factory makes every row a CharacterSelectListItem bound to this scene. With
        // WidthPercent and HeightPercent at 1, the negative offsets shrink the list from the
        // client area's size. That removes 20 pixels across for the two 10-pixel margins, and 55
        // down for the gap, the footer row and the spacing.
        CharacterList = new DXListBoxControl<SelectCharacterInfo>(ClientArea, p => new CharacterSelectListItem(p, scene))
        {
            X = 10,
            Width = -(10 * 2),
            WidthPercent = 1,
            
            Y = CharacterLimitLabel.Area.Bottom + 10,
            Height = -(10 + 40 + 5),
            HeightPercent = 1,
        };
        CharacterList.PropertyChanged += CharacterListOnPropertyChanged;

        StartButton = new DXButtonControl(this)
        {
            XPercent = 0.5f,
            XPivot = 0.5f,
            
            YPercent = 1,
            YPivot = 1,
            Y = -10,
            
            Width = 150,
            Height = 25,
            
            LabelTranslationKey = LanguageKey.OK,
        };
        StartButton.MouseClick += (_, _) => StartGame();
    }

    public void StartGame(bool force = false)
    {
        // A request with nothing selected is dropped. Otherwise StartAttempted is set before
        // UpdateUI, so the scene can show the pending attempt. Force is passed through unchanged.
        if (Scene.SelectedInfo == null) return;
        Scene.StartAttempted = true;
        Scene.UpdateUI();
        Scene.Envir.Enqueue(new StartGame { Id = Scene.SelectedInfo.Id, Force = force });
    }

    private void CharacterListOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only a change of SelectedItem matters here; every other property notification from the
        // list is ignored.
        if (e.PropertyName != nameof(DXListBoxControl<SelectCharacterInfo>.SelectedItem)) return;
        Scene.SelectedInfo = CharacterList.SelectedItem;
        Scene.UpdateUI();
    }
}
