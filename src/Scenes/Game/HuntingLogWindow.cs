/*
 * Provides the hunting log screen: a filterable, ordered list of monsters on the left and a detail
 * panel on the right. The detail panel shows the selected monster's stats, grade, bonus text and
 * an animated preview. Changes to either search box rebuild the list through UpdateList, and
 * UpdateList keeps the current selection and scroll position where it can. A change of selection,
 * or showing the window, runs UpdateDisplay, which fills the panel from the selected monster's
 * ClientHuntingLog or from placeholder values when that is null. Process advances the preview
 * animation, and the panel's AfterRender handler draws it scaled to fit.
 */
using System.Drawing;
using System.Linq;
using DXLibrary.Controls;
using Game.Models;
using Shared;
using Shared.DbModels;
using Shared.Enums;

namespace Game.Scenes.Game;

/// <summary>
/// One row of the hunting log list, showing a monster's name and its log progress. Setting Item or
/// Selected goes through SetProperty, so OnPropertyChanged redraws the text and border colours
/// without the list calling either update method.
/// </summary>
public class HuntingLogListItem : DXControl, IDXListBoxItem<MonsterInfo>
{
    public GameScene Scene { get; }
    
    private MonsterInfo _Item;
    public MonsterInfo Item
    {
        get => _Item;
        set => SetProperty(ref _Item, value);
    }
    
    private bool _Selected;
    public bool Selected
    {
        get => _Selected;
        set => SetProperty(ref _Selected, value);
    }

    public DXLabelControl MonsterName { get; set; }
    public DXLabelControl ProgressLabel { get; set; }
    
    /// <summary>
    /// When false, UpdateColour clears both borders whatever the selection or hover state is.
    /// </summary>
    public bool CanUpdateColour { get; set; } = true;

    /// <summary>
    /// Height is fixed at 30. MonsterName is centred vertically, and ProgressLabel copies its
    /// settings before moving beside it. With X 5 and width 150, the name ends at 155, so the
    /// progress label starts at 160 and is 140 wide.
    /// </summary>
    public HuntingLogListItem(DXControl parent, GameScene scene) : base(parent)
    {
        Scene = scene;
        Height = 30;
        MonsterName = new DXLabelControl(this)
        {
            X = 5,
            Width = 150,
            YPercent = 0.5F,
            YPivot = 0.5F,
            TextYPercent = 0.5F,
            TextYPivot = 0.5F,
            BorderColour = Color.Gray,
            IsInteractable = false
        };
        ProgressLabel = new DXLabelControl(this);
        ProgressLabel.CopyFrom(MonsterName);
        ProgressLabel.X = MonsterName.Area.Right + 5F;
        ProgressLabel.Width = 140F;
    }
    
    /// <summary>
    /// A null Item leaves the labels as they are. A monster with no ClientHuntingLog is hidden
    /// behind question marks, and its progress text is cleared.
    /// </summary>
    public void UpdateDisplay()
    {
        if (Item == null)
        {
            return;
        }

        if (Item.ClientHuntingLog == null)
        {
            MonsterName.Text = "??????????";
            ProgressLabel.TranslationKey = null;
            return;
        }

        MonsterName.Text = Scene.Envir.Language.GetName(Item);

        // A required experience of zero is shown as infinite. Handling it here also keeps the
        // division below from ever dividing by zero.
        if (Item.HuntingLogExperience == 0)
        {
            ProgressLabel.TranslationKey = LanguageKey.HuntingLog_Infinite;
            ProgressLabel.FontColour = Color.CornflowerBlue;
            return;
        }

        if (Item.ClientHuntingLog.Complete)
        {
            ProgressLabel.TranslationKey = LanguageKey.HuntingLog_Complete;
            ProgressLabel.FontColour = Color.Aquamarine;
            return;
        }

        // The progress parameter is a ratio rather than a percentage. For example, 250 gained out
        // of 1000 required passes 0.25 to the translation.
        ProgressLabel.TranslationKey = LanguageKey.HuntingLog_Progress;
        ProgressLabel.TranslationParameters = new object[]
        {
            (double)Item.ClientHuntingLog.Experience / Item.HuntingLogExperience,
        };
        ProgressLabel.FontColour = Color.White;
    }

    /// <summary>
    /// Chooses the border colour by priority: cleared when there is no item or colouring is
    /// disabled, then lime when selected, then blue while hovered, then grey for known monsters,
    /// and empty for unknown ones. Because of this order, a selected row stays lime even while the
    /// mouse is over it.
    /// </summary>
    private void UpdateColour()
    {
        if (Item == null || !CanUpdateColour)
        {
            MonsterName.BorderColour = Color.Empty;
            ProgressLabel.BorderColour = Color.Empty;
            return;
        }
        
        if (Selected)
        {
            MonsterName.BorderColour = Color.Lime;
            ProgressLabel.BorderColour = Color.Lime;
            return;
        }
        
        if (Manager.MouseControl == this)
        {
            MonsterName.BorderColour = Color.DodgerBlue;
            ProgressLabel.BorderColour = Color.DodgerBlue;
            return;
        }

        if (Item.ClientHuntingLog == null)
        {
            MonsterName.BorderColour = Color.Empty;
            ProgressLabel.BorderColour = Color.Empty;
        }
        else
        {
            MonsterName.BorderColour = Color.Gray;
            ProgressLabel.BorderColour = Color.Gray;
        }
    }
    
    /// <summary>
    /// Each mouse and focus override calls the base handler first and then recolours, so the border
    /// follows hover and focus changes.
    /// </summary>
    public override void OnMouseEnter()
    {
        base.OnMouseEnter();
        UpdateColour();
    }
    public override void OnMouseLeave()
    {
        base.OnMouseLeave();
        UpdateColour();
    }
    public override void OnFocus()
    {
        base.OnFocus();
        UpdateColour();
    }
    public override void OnLostFocus()
    {
        base.OnLostFocus();
        UpdateColour();
    }

    /// <summary>
    /// A new Item needs both its text and its colour refreshed. A change to Selected affects only
    /// the border.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(Item):
                UpdateDisplay();
                UpdateColour();
                break;
            case nameof(Selected):
                UpdateColour();
                break;
        }
    }
}

/// <summary>
/// The hunting log window. It starts hidden and is not a layer, and its client area is sized
/// automatically once every child control has been placed.
/// </summary>
public class HuntingLogWindow : DXWindowControl
{
    public GameScene Scene { get; }
    
    public DXLabelControl NameLabel;
    public DXLabelControl LevelLabel;
    public DXLabelControl DamageDealtLabel;
    public DXLabelControl DamageTakenLabel;
    public DXLabelControl KillCountLabel;
    public DXLabelControl DeathCountLabel;
    public DXLabelControl GradeLabel;
    public DXLabelControl InfoLabel;
    public DXTextBoxControl SearchBox { get; set; }
    public DXTextBoxControl DropSearchBox { get; set; }
    public DXListBoxControl<MonsterInfo> HuntingLogList { get; set; }
    public DXControl RightPanel { get; set; }
    public MonsterObject MonsterDisplay { get; set; }
    public DXButtonControl DropButton { get; set; }

    /// <summary>
    /// The layout is built by chaining CopyFrom: each new label copies a sibling and then changes
    /// only its position, text key or style, so changing a base label also changes the labels
    /// copied after it. The list is built once at the end so the window opens already filled.
    /// </summary>
    public HuntingLogWindow(GameScene scene) : base(scene)
    {
        Scene = scene;
        Footer.IsVisible = false;
        Title.TranslationKey = LanguageKey.HuntingLog_Window;
        IsVisible = false;
        IsLayer = false;

        DXLabelControl searchLabel = new DXLabelControl(ClientArea)
        {
            X = 10,
            Y = 10,
            Height = 25,
            TextYPercent = 0.5F,
            TextYPivot = 0.5F,
            TranslationKey = LanguageKey.HuntingLog_FilterByMonster,
        };
        SearchBox = new DXTextBoxControl(ClientArea)
        {
            X = searchLabel.Area.Right + 5,
            Y = 10,
            Width = 267,
            Height = 25,
        };

        DXLabelControl dropSearchLabel = new DXLabelControl(ClientArea);
        dropSearchLabel.CopyFrom(searchLabel);
        dropSearchLabel.X = SearchBox.Area.Right + 55;
        dropSearchLabel.TranslationKey = LanguageKey.HuntingLog_FilterByDrop;
        DropSearchBox = new DXTextBoxControl(ClientArea)
        {
            X = dropSearchLabel.Area.Right + 5,
            Y = 10,
            Width = 200,
            Height = 25,
        };
        
        DXLabelControl monsterIndexLabel = new DXLabelControl(ClientArea)
        {
            Y = SearchBox.Area.Bottom + 10,
            X = 15,
            FontColour = Color.Cornsilk,
            FontStyle = FontStyle.Bold,
            TranslationKey = LanguageKey.MonstersList,
            TextYPercent = 0.5F,
            TextYPivot = 0.5F,
        };
        
        DXLabelControl otherOptionsLabel = new DXLabelControl(ClientArea);
        otherOptionsLabel.CopyFrom(monsterIndexLabel);
        otherOptionsLabel.X = otherOptionsLabel.X + 155;
        otherOptionsLabel.TranslationKey = LanguageKey.OtherOptions;

        // The list creates a HuntingLogListItem for each MonsterInfo. The right panel matches the
        // list's top and height, and it takes the window's back colour.
        HuntingLogList = new DXListBoxControl<MonsterInfo>(ClientArea, p => new HuntingLogListItem(p, Scene))
        {
            X = 10,
            Y = monsterIndexLabel.Area.Bottom + 5,
            FullItemWidth = true,
            Width = 320,
            Height = 362,
        };

        RightPanel = new DXControl(ClientArea)
        {
            X = HuntingLogList.Area.Right + 5,
            Y = monsterIndexLabel.Area.Bottom + 5,
            Width = 300,
            Height = HuntingLogList.Height,
            BackColour = BackColour,
        };
        // The monster preview is not a child control. It is drawn by hand after the right panel
        // renders, so it appears on top of the panel's contents.
        RightPanel.AfterRender += RightPanelOnAfterRender;

        // Right-aligned 10 in from the client edge. With YPivot 1, the button's bottom sits 5
        // above the right panel's top. It stays hidden until a known monster with drops is
        // selected.
        DropButton = new DXButtonControl(ClientArea)
        {
            X = -10,
            XPercent = 1,
            XPivot = 1,
            Y = RightPanel.Y - 5,
            YPivot = 1,
            Height = 25,
            Width = 100,
            LabelTranslationKey = LanguageKey.ShowDrop,
            IsVisible = false,
        };
        // Opens the item filter window set to hunting log items for the selected monster. Nothing
        // happens for a monster without a ClientHuntingLog.
        DropButton.MouseClick += (_, _) =>
        {
            if (HuntingLogList.SelectedItem?.ClientHuntingLog != null)
            {
                Scene.ItemFilterWindow.TypeFilter.SelectedItem = ItemType.HuntingLog;
                Scene.ItemFilterWindow.MonsterFilter.SelectedItem = HuntingLogList.SelectedItem;
                Scene.ItemFilterWindow.Show();
            }
        };
        
        new DXImageControl(RightPanel)
        {
            XPercent = 0.5F,
            XPivot = 0.5F,
            YPercent = 0.45F,
            YPivot = 0.5F,
            Height = 85,
            Index = 221,
            IsInteractable = false,
            Opacity = 0.25F,
        };

        NameLabel = new DXLabelControl(RightPanel)
        {
            Y = 200,
            XPercent = 0.5F,
            XPivot = 0.5F,
            FontColour = Color.Aquamarine,
            FontStyle = FontStyle.Underline,
            OutlineColour = Color.Black,
            Outline = true,
            FontSize = 13F,
            Text = "????????"
        };
        LevelLabel = new DXLabelControl(RightPanel);
        LevelLabel.CopyFrom(NameLabel);
        LevelLabel.Y = NameLabel.Area.Bottom;
        LevelLabel.TranslationKey = LanguageKey.MonsterLevel;
        LevelLabel.FontStyle = FontStyle.Regular;
        LevelLabel.FontColour = Color.White;
        
        // The caption labels for kills and deaths are right-pivoted at 35% of the panel width, and
        // those for damage at 85%. So each caption ends at its anchor point.
        DXLabelControl killCountLabel = new DXLabelControl(RightPanel);
        killCountLabel.CopyFrom(LevelLabel);
        killCountLabel.XPercent = 0.35F;
        killCountLabel.XPivot = 1;
        killCountLabel.FontSize = 12F;
        killCountLabel.Y = LevelLabel.Area.Bottom + 5;
        killCountLabel.TranslationKey = LanguageKey.HuntingLog_KillCount;
        killCountLabel.FontStyle = FontStyle.Regular;
        
        DXLabelControl deathCountLabel = new DXLabelControl(RightPanel);
        deathCountLabel.CopyFrom(killCountLabel);
        deathCountLabel.Y = killCountLabel.Area.Bottom + 5;
        deathCountLabel.TranslationKey = LanguageKey.HuntingLog_DeathCount;
        
        DXLabelControl damageDealtLabel = new DXLabelControl(RightPanel);
        damageDealtLabel.CopyFrom(killCountLabel);
        damageDealtLabel.XPercent = 0.85F;
        damageDealtLabel.TranslationKey = LanguageKey.HuntingLog_DamageDealt;

        DXLabelControl damageTakenLabel = new DXLabelControl(RightPanel);
        damageTakenLabel.CopyFrom(damageDealtLabel);
        damageTakenLabel.Y = damageDealtLabel.Area.Bottom + 5;
        damageTakenLabel.TranslationKey = LanguageKey.HuntingLog_DamageTaken;

        // Each value label copies its caption and then switches to a left pivot shifted 5 to the
        // right. The number therefore starts just after the caption's anchor on the same row.
        DamageDealtLabel = new DXLabelControl(RightPanel);
        DamageDealtLabel.CopyFrom(damageDealtLabel);
        DamageDealtLabel.XPivot = 0;
        DamageDealtLabel.X += 5;
        
        DamageTakenLabel = new DXLabelControl(RightPanel);
        DamageTakenLabel.CopyFrom(damageTakenLabel);
        DamageTakenLabel.XPivot = 0;
        DamageTakenLabel.X += 5;
        
        KillCountLabel = new DXLabelControl(RightPanel);
        KillCountLabel.CopyFrom(killCountLabel);
        KillCountLabel.XPivot = 0;
        KillCountLabel.X += 5;
        
        DeathCountLabel = new DXLabelControl(RightPanel);
        DeathCountLabel.CopyFrom(deathCountLabel);
        DeathCountLabel.XPivot = 0;
        DeathCountLabel.X += 5;

        // The preview object is built from the scene but placed in no control. Its position and
        // scale are set on every render in RightPanelOnAfterRender.
        MonsterDisplay = new MonsterObject(scene)
        {
            Direction = MirDirection.Down
        };

        GradeLabel = new DXLabelControl(RightPanel);
        GradeLabel.CopyFrom(deathCountLabel);
        GradeLabel.Y = deathCountLabel.Area.Bottom + 10;

        GradeLabel.XPivot = 0.5F;
        GradeLabel.XPercent = 0.5F;

        // Both search boxes rebuild the whole list on every text change. The drop box compares
        // against nameof(SearchBox.Text), which gives the same "Text" string as its own Text
        // property.
        SearchBox.PropertyChanged += (_, args) => 
        {
            if (args.PropertyName == nameof(SearchBox.Text))
            {
                UpdateList();
            }
        };

        DropSearchBox.PropertyChanged += (_, args) => 
        {
            if (args.PropertyName == nameof(SearchBox.Text))
            {
                UpdateList();
            }
        };
        
        HuntingLogList.PropertyChanged += (_, args) => 
        {
            if (args.PropertyName == nameof(HuntingLogList.SelectedItem))
            {
                UpdateDisplay();
            }
        };

        // The default parameters 5, 5, 0.05 and 0.05 match what UpdateDisplay produces for a power
        // of 5, the same values it falls back to when no known monster is selected.
        InfoLabel = new DXLabelControl(ClientArea)
        {
            X = 10,
            Y = HuntingLogList.Area.Bottom + 15,
            FontColour = Color.Cornsilk,
            TranslationKey = LanguageKey.HuntingLog_Modifiers,
            TranslationParameters = new object[]
            {
                5,
                5,
                0.05F,
                0.05F,
            },
            FontSize = 12F,
        };

        AutoSetClientWidth();
        AutoSetClientHeight();
        
        UpdateList();
    }

    /// <summary>
    /// The preview is centred in the panel's on-screen area, offset by the object's own drawing
    /// area. Only an oversized monster is scaled down. Taking the smaller of the two ratios keeps
    /// the aspect ratio: for example, a sprite 600 wide and 100 high in a 300-wide panel gives 0.5
    /// and 2.0, so the scale is 0.5.
    /// </summary>
    private void RightPanelOnAfterRender(object sender, System.EventArgs e)
    {
        if (MonsterDisplay.Image != MonsterImage.None)
        {
            MonsterDisplay.DrawX = (int)(RightPanel.DisplayArea.X + (RightPanel.Width / 2F)) + MonsterDisplay.ObjectArea.X - 24;
            MonsterDisplay.DrawY = (int)(RightPanel.DisplayArea.Y + (RightPanel.Height / 2F)) + MonsterDisplay.ObjectArea.Y - 24;
            
            SizeF scale = new SizeF(1F, 1F);

            if (MonsterDisplay.ObjectArea.Width > RightPanel.Width || 
                MonsterDisplay.ObjectArea.Height > 200)
            {
                scale.Width = RightPanel.Width / MonsterDisplay.ObjectArea.Width;
                scale.Height = 200F / MonsterDisplay.ObjectArea.Height;
            }

            MonsterDisplay.Scale = System.Math.Min(scale.Width, scale.Height);
            
            MonsterDisplay.BeginDraw(false);
        }
    }

    /// <summary>
    /// Rebuilds the list from every MonsterInfo in the context. It keeps only those whose
    /// HuntingLog is null and whose HuntingLogOrder is non-zero, applies the two search filters,
    /// and sorts by HuntingLogOrder and then Level. The previous selection and scroll value are
    /// captured first, because clearing the items would lose them.
    /// </summary>
    public void UpdateList()
    {
        MonsterInfo selectedItem = HuntingLogList.SelectedItem;
        float scrollValue = HuntingLogList.ScrollBar.Value;
        
        HuntingLogList.ClearItems();
        HuntingLogList.AddItems(Scene.Envir.Context.GetItems<MonsterInfo>()
            .Where(x => x.HuntingLog == null)
            .Where(x => x.HuntingLogOrder != 0)
            .Where(x =>
            {
                // The name filter is a case-insensitive substring match on the localised name. An
                // empty box lets every monster through to the drop filter.
                if (!string.IsNullOrEmpty(SearchBox.Text))
                {
                    string name = Scene.Envir.Language.GetName(x);

                    if (!string.IsNullOrEmpty(SearchBox.Text) &&
                        !name.Contains(SearchBox.Text, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                
                // A monster passes the drop filter when any of its drops with a non-null item has
                // a localised name containing the text, ignoring case. A monster with no drops
                // fails whenever the drop box has text.
                if (string.IsNullOrEmpty(DropSearchBox.Text))
                {
                    return true;
                }

                foreach (DropInfo drop in x.Drops)
                {
                    if (drop.Item == null)
                    {
                        continue;
                    }
                    
                    if (Scene.Envir.Language.GetName(drop.Item).Contains(DropSearchBox.Text, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }).OrderBy(x => x.HuntingLogOrder)
            .ThenBy(x => x.Level));

        // The old selection is restored only if it survived filtering. Otherwise the first known
        // monster is chosen, falling back to the first row. An empty list leaves the selection
        // null.
        if (selectedItem != null && HuntingLogList.Items.Contains(selectedItem))
        {
            HuntingLogList.SelectedItem = selectedItem;
        }
        else
        {
            HuntingLogList.SelectedItem = HuntingLogList.Items.FirstOrDefault(x => x.ClientHuntingLog != null) ?? 
                                          HuntingLogList.Items.FirstOrDefault();
        }

        // The scroll value is restored after the selection is set, so the list keeps its position
        // rather than jumping to the selected row.
        HuntingLogList.ScrollBar.Value = scrollValue;
        UpdateDisplay();
    }

    /// <summary>
    /// Refreshes the rows first and then the detail panel. With no selection, or an unknown
    /// monster, every field is reset to question marks, zeros, a grade of None, no preview, the
    /// default bonus values and a hidden drop button.
    /// </summary>
    public void UpdateDisplay()
    {
        HuntingLogList.UpdateDisplay();

        if (HuntingLogList.SelectedItem?.ClientHuntingLog == null)
        {
            NameLabel.Text = "????????";
            LevelLabel.TranslationParameters = new object[]
            {
                "??",
            };
            DamageDealtLabel.Text = "0";
            DamageTakenLabel.Text = "0";
            KillCountLabel.Text = "0";
            DeathCountLabel.Text = "0";
            GradeLabel.Text = $"Grade <C=White>None</C>";
            MonsterDisplay.Image = MonsterImage.None;
            InfoLabel.TranslationParameters = new object[]
            {
                5,
                5,
                0.05F,
                0.05F,
            };
            DropButton.IsVisible = false;
            return;
        }

        NameLabel.Text = Scene.Envir.Language.GetName(HuntingLogList.SelectedItem);
        LevelLabel.TranslationParameters = new object[]
        {
            HuntingLogList.SelectedItem.Level,
        };
        DamageDealtLabel.Text = HuntingLogList.SelectedItem.ClientHuntingLog.DamageDealt.ToString("n0");
        DamageTakenLabel.Text = HuntingLogList.SelectedItem.ClientHuntingLog.DamageTaken.ToString("n0");
        KillCountLabel.Text = HuntingLogList.SelectedItem.ClientHuntingLog.KillCount.ToString("n0");
        DeathCountLabel.Text = HuntingLogList.SelectedItem.ClientHuntingLog.DeathCount.ToString("n0");
        // Grades missing from RarityColours are shown in white. The colour goes inline into the
        // label's markup as an ARGB integer.
        if (!Globals.RarityColours.TryGetValue(HuntingLogList.SelectedItem.ClientHuntingLog.Grade, out Color colour))
        {
            colour = Color.White;
        }
        GradeLabel.Text = $"Grade <C={colour.ToArgb()}>{HuntingLogList.SelectedItem.ClientHuntingLog.Grade}</C>";
        DropButton.IsVisible = HuntingLogList.SelectedItem.Drops.Count > 0;

        // Power fills the bonus text both as a whole number and as a fraction. For example, a
        // power of 20 gives 20, 20, 0.2 and 0.2.
        int percent = HuntingLogList.SelectedItem.ClientHuntingLog.Power;
        InfoLabel.TranslationParameters = new object[]
        {
            percent, 
            percent, 
            percent / 100F,
            percent / 100F,
        };

        // Changing the image reloads the preview's libraries and resets its frame start time
        // before the first Process call, so the new monster's animation is set up before the next
        // render.
        MonsterDisplay.Image = HuntingLogList.SelectedItem.Image;
        MonsterDisplay.UpdateLibraries();
        MonsterDisplay.FrameStartTime = System.DateTime.MinValue;
        MonsterDisplay.Process();
    }

    /// <summary>
    /// Advances the preview animation on every tick. The window's texture is marked dirty only when
    /// the frame index actually changes, so a still frame does not force a redraw.
    /// </summary>
    public override void Process()
    {
        base.Process();

        if (MonsterDisplay.Image != MonsterImage.None)
        {
            int frameIndex = MonsterDisplay.FrameIndex;
            MonsterDisplay.Process();
            
            if (frameIndex != MonsterDisplay.FrameIndex)
            {
                DirtyTexture();
            }
        }
    }

    /// <summary>
    /// The panel is refreshed on each show, so stats that changed while the window was hidden are
    /// current when it opens.
    /// </summary>
    public override void Show()
    {
        base.Show();
        UpdateDisplay();
    }
}
