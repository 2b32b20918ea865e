/*
 * The character-creation window lets the player choose a gender and a class with buttons, type a
 * name, and confirm to enqueue a CreateCharacter message. The choices are held in SelectedClass
 * and SelectedGender. Setting either one goes through SetProperty into OnPropertyChanged, which
 * highlights the matching button and swaps the animated preview. Name edits call UpdateUI, which
 * checks the name against Globals.CharacterRegex, colours the text box border and enables Confirm
 * only while CanCreate is true. Pressing Enter in the text box or the window takes the same path
 * as the Confirm button. Clear restores the defaults and hides the window; Show re-lays the class
 * buttons and focuses the name box.
 */
using System;
using System.ComponentModel;
using DXLibrary.Controls;
using Shared;
using Shared.Enums;
using Shared.Network.Game;
using System.Drawing;
using System.Windows.Forms;

namespace Game.Scenes.Select;

public class CreateCharacterWindow : DXWindowControl
{
    #region Properties

    public SelectScene Scene { get; }
    
    /// <summary>
    /// CharacterDisplay plays the body animation; CharacterEffectDisplay is a blended layer drawn
    /// over it for the classes that use one.
    /// </summary>
    public DXAnimatedControl CharacterDisplay { get; set; }
    public DXAnimatedControl CharacterEffectDisplay { get; set; }

    public DXTextBoxControl NameTextBox;

    public DXButtonControl MaleButton, FemaleButton;
    public DXButtonControl WarriorButton, WizardButton, TaoistButton, AssassinButton;

    public DXLabelControl NameLabel;

    private MirClass _SelectedClass;
    public MirClass SelectedClass
    {
        get => _SelectedClass;
        set => SetProperty(ref _SelectedClass, value);
    }

    private MirGender _SelectedGender;
    public MirGender SelectedGender
    {
        get => _SelectedGender;
        set => SetProperty(ref _SelectedGender, value);
    }

    public bool NameValid { get; set; }
    public bool CreateAttempted { get; set; }
    /// <summary>
    /// CanCreate is true only with a valid name and no request sent yet. Only Create sets
    /// CreateAttempted, and this class never sets it back to false.
    /// </summary>
    public bool CanCreate => NameValid && !CreateAttempted;

    public DXButtonControl ConfirmButton;

    #endregion

    public CreateCharacterWindow(SelectScene scene) : base(scene)
    {
        Scene = scene;

        Width = 460;
        Height = 500;

        IsVisible = false;
        
        Title.TranslationKey = LanguageKey.CreateCharacter;
        CanMove = false;

        // Character
        CharacterDisplay = new DXAnimatedControl(ClientArea)
        {
            XPercent = 0.5f,
            YPercent = 0.35f,
            Library =  Scene.Envir.GetLibrary(DXImageFile.CharacterSelect),
            FrameCount = 16,
            Loop = true,
            FrameInterval = TimeSpan.FromMilliseconds(100),
            Scale = new SizeF(0.5f, 0.5f)
        };

        // The effect layer takes the preview's position, library, frame count and timing from
        // CharacterDisplay, then draws blended on top. It stays hidden until a class that uses it
        // is picked.
        CharacterEffectDisplay = new DXAnimatedControl(ClientArea);
        CharacterEffectDisplay.CopyFrom(CharacterDisplay);

        CharacterEffectDisplay.IsVisible = false;
        CharacterEffectDisplay.Blend = true;
        CharacterEffectDisplay.IsInteractable = false;

        // Closing the window returns to the selection interface instead of only hiding the window.
        CloseButton.MouseClick += (_, _) => scene.ShowSelectInterface();

        // Gender
        MaleButton = new DXButtonControl(ClientArea)
        {
            XPercent = 0.375f,
            XPivot = 0.5f,
            
            Y = 240,
            
            Index = 40
        };

        // The female button shares the male button's settings and moves to 0.625. With the male
        // button at 0.375, the pair sits evenly on either side of the centre.
        FemaleButton = new DXButtonControl(ClientArea);
        FemaleButton.CopyFrom(MaleButton);
        FemaleButton.XPercent = 0.625f;
        FemaleButton.Index = 41;

        // Class
        WarriorButton = new DXButtonControl(ClientArea)
        {
            XPivot = 0.5f,
            Y = MaleButton.Area.Bottom + 20,
            Index = 45
        };

        // The class buttons share Warrior's settings. Their final X and Y are set by
        // LayoutClassButtons.
        WizardButton = new DXButtonControl(ClientArea);
        WizardButton.CopyFrom(WarriorButton);
        WizardButton.Index = 46;

        TaoistButton = new DXButtonControl(ClientArea);
        TaoistButton.CopyFrom(WarriorButton);
        TaoistButton.Index = 47;
        
        AssassinButton = new DXButtonControl(ClientArea);
        AssassinButton.CopyFrom(WarriorButton);
        AssassinButton.Index = 48;
        AssassinButton.IsVisible = true;

        // Name
        NameLabel = new DXLabelControl(ClientArea)
        {
            X = 140,
            XPivot = 1,
            
            Y = WarriorButton.Area.Bottom + 20,
            Height = 25,

            TextYPercent = 0.5f,
            TextYPivot = 0.5f,

            TranslationKey = LanguageKey.Name
        };

        // The name box starts 5 pixels right of the label's right-aligned edge at 140.
        NameTextBox = new DXTextBoxControl(ClientArea)
        {
            X = NameLabel.X + 5,
            Y = NameLabel.Y,
            Width = 200,
            Height = 25,
        };

        // Confirm Button
        ConfirmButton = new DXButtonControl(Footer)
        {
            XPercent = 0.5f,
            XPivot = 0.5f,

            YPercent = 0.5f,
            YPivot = 0.5f,
            Y = -1,

            Width = 150,
            
            LabelTranslationKey = LanguageKey.Create,
        };

        // The layout runs before the auto-sizing calls, so the client width and height are
        // measured from the final button and name positions.
        LayoutClassButtons();

        AutoSetClientWidth(minimumWidth: 400);
        AutoSetClientHeight(minimumHeight: 0);

        // The defaults are set only after every control exists, because OnPropertyChanged reaches
        // the buttons and both animated displays.
        SelectedClass = MirClass.Warrior;
        SelectedGender = MirGender.Male;

        MaleButton.MouseClick += (_, _) => SelectedGender = MirGender.Male;
        FemaleButton.MouseClick += (_, _) => SelectedGender = MirGender.Female;

        WarriorButton.MouseClick += (_, _) => SelectedClass = MirClass.Warrior;
        WizardButton.MouseClick += (_, _) => SelectedClass = MirClass.Wizard;
        TaoistButton.MouseClick += (_, _) => SelectedClass = MirClass.Taoist;
        AssassinButton.MouseClick += (_, _) => SelectedClass = MirClass.Assassin;

        NameTextBox.PropertyChanged += TextBoxOnPropertyChanged;
        // The Enter-key handler is attached only when the inner TextBox exists.
        if (NameTextBox.TextBox != null)
            NameTextBox.TextBox.KeyPress += TextBoxOnKeyPress;

        ConfirmButton.MouseClick += (_, _) => Create();

        // The first pass runs with an empty name, so Confirm starts disabled and the border starts
        // grey.
        UpdateUI();
    }

    public void UpdateUI()
    {
        // An empty name gives a grey border and NameValid false. A non-empty name that fails the
        // regex turns the border red, and a match turns it green.
        NameValid = !string.IsNullOrEmpty(NameTextBox.Text) && Globals.CharacterRegex.IsMatch(NameTextBox.Text);
        NameTextBox.BorderColour = string.IsNullOrEmpty(NameTextBox.Text) ? Color.Gray : NameValid ? Color.Green : Color.Red;

        ConfirmButton.IsEnabled = CanCreate;
    }
    
    private void TextBoxOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(DXTextBoxControl.Text)) return;
        
        UpdateUI();
    }
    
    private void TextBoxOnKeyPress(object sender, KeyPressEventArgs e)
    {
        // Only Enter ('\r') is handled, and it is marked as handled. An invalid name sends focus
        // back to the box. A valid name creates only if no request has been sent yet; otherwise
        // nothing happens.
        if (e.KeyChar != '\r') return;

        e.Handled = true;

        if (!NameValid)
            NameTextBox.SetFocus();
        else if (CanCreate)
            Create();
    }

    public void Create()
    {
        // The flag is set before UpdateUI, so Confirm is disabled as soon as one request is
        // enqueued and repeated clicks or Enter presses can't send another.
        CreateAttempted = true;

        Scene.Envir.Enqueue(new CreateCharacter
        {
            Name = NameTextBox.Text,

            Class = SelectedClass,
            Gender = SelectedGender,
        });

        UpdateUI();
    }

    public override void OnKeyPress(KeyPressEventArgs e)
    {
        base.OnKeyPress(e);

        // This is the same Enter handling as the text box, applied at window level after the base
        // handler has run.
        if (e.KeyChar != '\r') return;

        e.Handled = true;

        if (!NameValid)
            NameTextBox.SetFocus();
        else if (CanCreate)
            Create();
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(SelectedClass):
                // Each class button compares itself with the one selected class, so exactly one
                // button is highlighted.
                WarriorButton.IsSelected = SelectedClass == MirClass.Warrior;
                WizardButton.IsSelected = SelectedClass == MirClass.Wizard;
                TaoistButton.IsSelected = SelectedClass == MirClass.Taoist;
                AssassinButton.IsSelected = SelectedClass == MirClass.Assassin;

                UpdateCharacterDisplay();
                break;
            case nameof(SelectedGender):
                MaleButton.IsSelected = SelectedGender == MirGender.Male;
                FemaleButton.IsSelected = SelectedGender == MirGender.Female;

                UpdateCharacterDisplay();
                break;
        }
    }

    private void UpdateCharacterDisplay()
    {
        // If either choice is None, both layers are hidden and no frame index is set.
        if (SelectedClass == MirClass.None || SelectedGender == MirGender.None)
        {
            CharacterDisplay.IsVisible = false;
            CharacterEffectDisplay.IsVisible = false;

            return;
        }

        CharacterDisplay.IsVisible = true;
        // The effect layer takes the body's animation start time, so the two layers' frames stay
        // in step.
        CharacterEffectDisplay.AnimationStart = CharacterDisplay.AnimationStart;

        switch (SelectedClass)
        {
            case MirClass.Warrior:
                if (SelectedGender == MirGender.Male)
                {
                    // StartIndex is the first of the 16 looping frames. Each class and gender pair
                    // has its own run.
                    CharacterDisplay.StartIndex = 40;

                    CharacterEffectDisplay.IsVisible = false;
                }
                else if (SelectedGender == MirGender.Female)
                {
                    CharacterDisplay.StartIndex = 60;

                    CharacterEffectDisplay.IsVisible = false;
                }
                break;
            // Only Wizard shows the effect layer. Its effect run starts 80 indexes after the body
            // run: 80 to 160 for male, 100 to 180 for female.
            case MirClass.Wizard:
                if (SelectedGender == MirGender.Male)
                {
                    CharacterDisplay.StartIndex = 80;
                    CharacterEffectDisplay.StartIndex = 160;

                    CharacterEffectDisplay.IsVisible = true;
                }
                else if (SelectedGender == MirGender.Female)
                {
                    CharacterDisplay.StartIndex = 100;
                    CharacterEffectDisplay.StartIndex = 180;

                    CharacterEffectDisplay.IsVisible = true;
                }
                break;
            case MirClass.Taoist:
                if (SelectedGender == MirGender.Male)
                {
                    CharacterDisplay.StartIndex = 120;

                    CharacterEffectDisplay.IsVisible = false;
                }
                else if (SelectedGender == MirGender.Female)
                {
                    CharacterDisplay.StartIndex = 140;

                    CharacterEffectDisplay.IsVisible = false;
                }
                break;
            case MirClass.Assassin:
                if (SelectedGender == MirGender.Male)
                {
                    CharacterDisplay.StartIndex = 200;

                    CharacterEffectDisplay.IsVisible = false;
                }
                else if (SelectedGender == MirGender.Female)
                {
                    CharacterDisplay.StartIndex = 220;

                    CharacterEffectDisplay.IsVisible = false;
                }
                break;
        }
    }

    public void Clear()
    {
        // Restoring the defaults goes through OnPropertyChanged again, so the button highlights
        // and the preview return to male Warrior before the window hides.
        SelectedClass = MirClass.Warrior;
        SelectedGender = MirGender.Male;

        NameTextBox.Text = string.Empty;

        this.Hide();
    }
    
    public override void Show()
    {
        // The class buttons are placed before the window becomes visible. Focus is set after Show,
        // so typing goes straight into the name box.
        LayoutClassButtons();
        base.Show();

        NameTextBox.SetFocus();
    }

    private void LayoutClassButtons()
    {
        // The class row starts 20 pixels below the bottom of the gender buttons.
        float y = MaleButton.Area.Bottom + 20;

        DXButtonControl[] classButtons =
        {
            WarriorButton,
            WizardButton,
            TaoistButton,
            AssassinButton
        };

        for (int i = 0; i < classButtons.Length; i++)
        {
            classButtons[i].IsVisible = true;
            classButtons[i].XPivot = 0.5f;
            // (i + 0.5) / 4 gives 0.125, 0.375, 0.625 and 0.875. With XPivot 0.5, that centres
            // each button in its own quarter of the width.
            classButtons[i].XPercent = (i + 0.5f) / classButtons.Length;
            classButtons[i].Y = y;
        }

        if (NameLabel != null && NameTextBox != null)
        {
            // The name row goes 20 pixels below the lower of those two class buttons' bottoms, and
            // the label and box share that Y.
            float nameY = Math.Max(AssassinButton.Area.Bottom, TaoistButton.Area.Bottom) + 20;

            NameLabel.Y = nameY;
            NameTextBox.Y = nameY;
        }
    }
}
