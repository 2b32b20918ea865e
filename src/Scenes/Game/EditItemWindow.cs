/*
 * Lets the user edit one item's stats and durability. The item sits alone in a read-only one-cell
 * grid, and its stats appear as editable text with one "name value" entry per line or per comma.
 * Assigning Item fills the controls from the item under the Updating flag, so the change events
 * those writes raise do not parse half-filled text back into the item. After that, each edit of
 * the stat text or the durability box runs UpdateDisplay. UpdateDisplay clears Item.Stats,
 * rebuilds it from the text and refreshes the grid.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;

namespace Game.Scenes.Game;

public class EditItemWindow : DXWindowControl
{
    public GameScene Scene { get; }

    public ItemGridControl ItemGrid { get; set; }
    public DXLabelControl DurabilityLabel { get; set; }
    public DXNumberBox<int> DurabilityBox { get; set; }
    public DXTextBoxControl StatList { get; set; }
    public DXButtonControl AddStatButton { get; set; }
    public DXButtonControl RemoveStatButton { get; set; }
    public DXButtonControl SaveButton { get; set; }

    /// <summary>
    /// Setting this raises a property change that OnPropertyChanged handles by reloading the grid,
    /// the durability controls and the stat text from the new item.
    /// </summary>
    public UserItem Item { get => field; set => SetProperty(ref field, value); }

    /// <summary>
    /// Holds a text box of this window that was taken off keyboard focus while the mouse is over
    /// the item cell, so it can be handed back when the mouse leaves.
    /// </summary>
    public DXTextBoxControl HiddenTextBox { get; set; }

    /// <summary>
    /// While true, UpdateDisplay returns at once; OnPropertyChanged sets it around the load of a
    /// new item.
    /// </summary>
    public bool Updating { get; set; }

    public EditItemWindow(GameScene scene)
        : base(scene)
    {
        Scene = scene;

        Title.TranslationKey = LanguageKey.EditItem;
        Footer.IsVisible = false;
        IsVisible = false;

        CloseButton.MouseClick += (_, _) =>
        {
            // Cleared before disposing so the cell's mouse-leave handler has no text box left to
            // restore.
            HiddenTextBox = null;
            Dispose();
        };

        DXLabelControl itemNameLabel = new(ClientArea)
        {
            XPercent = 0.5F,
            XPivot = 0.5F,
            Y = 15,
            Height = 25,
            TranslationKey = LanguageKey.Item,
            TextYPivot = 0.5F,
            TextYPercent = 0.5F,
        };

        ItemGrid = new ItemGridControl(ClientArea, Scene)
        {
            XPercent = 0.5F,
            XPivot = 0.5F,
            Y = itemNameLabel.Area.Bottom + 5,
            GridWidth = 1,
            GridHeight = 1,
            GridLength = 1,
            ReadOnly = true,
        };
        ItemGrid.ScrollBar.IsVisible = false;

        DurabilityLabel = new DXLabelControl(ClientArea)
        {
            X = -5,
            XPercent = 0.5F,
            XPivot = 1,
            Y = ItemGrid.Area.Bottom + 15,
            Height = 25,
            TranslationKey = LanguageKey.Durability,
            TextYPivot = 0.5F,
            TextYPercent = 0.5F,
        };

        // Accepts 0 to 100000. Each value change reruns UpdateDisplay, which for non-equipment
        // copies the value into Item.Durability.
        DurabilityBox = new DXNumberBox<int>(ClientArea, 0, 100000)
        {
            Y = DurabilityLabel.Area.Y,
            XPercent = 0.5F,
            Height = 25,
            Width = 100
        };
        DurabilityBox.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(DurabilityBox.Value))
                UpdateDisplay();
        };

        DXLabelControl statLabel = new(ClientArea)
        {
            XPercent = 0.5F,
            XPivot = 0.5F,
            Y = DurabilityBox.Area.Bottom + 10,
            Height = 25,
            TranslationKey = LanguageKey.Stats,
            TextYPivot = 0.5F,
            TextYPercent = 0.5F,
        };

        // Each change of this text reparses the whole list into Item.Stats.
        StatList = new DXTextBoxControl(ClientArea)
        {
            X = 15,
            Width = 200,
            Height = 120,
            Y = statLabel.Area.Bottom + 5,
            MultiLine = true
        };
        StatList.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(StatList.Text))
                UpdateDisplay();
        };

        SaveButton = new DXButtonControl(ClientArea)
        {
            X = -15,
            Y = StatList.Area.Bottom + 20,
            XPercent = 1,
            XPivot = 1,
            Width = 100,
            Height = 25,
            LabelTranslationKey = LanguageKey.Save,
            Index = 13,
            Slice = new DXLibrary.Envir.DXSlice(10),
        };
        // Save writes nothing itself, because UpdateDisplay has already put the stats into Item as
        // they were typed.
        SaveButton.MouseClick += (_, _) =>
        {
            HiddenTextBox = null;
            Dispose();
        };

        ItemGrid.Cells[0].MouseEnter += (_, _) =>
        {
            // Only a text box inside this window is taken; one elsewhere in the scene keeps its
            // focus.
            if (Manager.ActiveTextBox != null && IsParentOf(Manager.ActiveTextBox))
            {
                HiddenTextBox = Manager.ActiveTextBox;
                Manager.ActiveTextBox = null;
            }
        };

        ItemGrid.Cells[0].MouseLeave += (_, _) =>
        {
            if (HiddenTextBox != null)
            {
                Manager.ActiveTextBox = HiddenTextBox;
                HiddenTextBox = null;
            }
        };

        AutoSetClientHeight();
        AutoSetClientWidth();
    }

    /// <summary>
    /// Function is used to update the Item to display any changes, Should be called whenever something is changed in the window
    /// </summary>
    public void UpdateDisplay()
    {
        // With no item there is nothing to write into. During a load the text is being filled from
        // the item and must not be parsed back.
        if (Item == null || Updating) return;

        // Compares a name with each StatType's language description, ignoring spaces and case, so
        // "maxdc" and "Max DC" compare equal. Returns None when nothing matches.
        StatType FromText(string text)
        {
            foreach (StatType stat in Enum.GetValues(typeof(StatType)))
            {
                if (string.Equals(Scene.Envir.Language.GetEnumDescription(stat).Replace(" ", ""), text.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
                    return stat;
            }

            return StatType.None;
        }

        // Stats are rebuilt from scratch on each call, so deleting a line from the text removes
        // its stat.
        Item.Stats.Clear();

        // Entries are split on new lines and on commas, and empty entries are dropped.
        foreach (var statString in StatList.Text.Split([Environment.NewLine, ","], StringSplitOptions.RemoveEmptyEntries))
        {
            // Splitting on non-word characters other than '-' breaks "Max DC 5" into words and
            // keeps a sign on the value; the last piece is read as the value and the rest
            // rejoined with spaces as the name.
            string[] split = Regex.Split(statString, @"[^\w-]");
            // A one-word entry has no value piece, so the whole entry is the name and its value
            // later falls back to 1.
            string statText = split.Length == 1 ? statString : string.Join(" ", split[..^1]);

            // The name can come out empty, e.g. " 5" splits into "" and "5", which leaves only the
            // value.
            if (string.IsNullOrEmpty(statText)) continue;

            StatType stat = FromText(statText);

            switch (stat)
            {
                // The name without its last piece matched nothing, so the last piece may belong to
                // the name. All pieces are rejoined and matched again; a match is stored with
                // value 1, and an entry that still matches nothing is skipped.
                case StatType.None:
                    statText = string.Join(" ", split);
                    stat = FromText(statText);

                    if (stat == StatType.None)
                        continue;
                    
                    Item.Stats.Add(stat, 1);
                    continue;
                // The MAC, PAD and SC names of each Random group are stored as one shared stat.
                // OnPropertyChanged shows that stat back under the MAC name, so any of the three
                // spellings reads back as the MAC one.
                case StatType.RandomMACNegation:
                case StatType.RandomPADNegation:
                case StatType.RandomSCNegation:
                    stat = StatType.CriticalDamageReduction;
                    break;
                case StatType.RandomMACPoison:
                case StatType.RandomPADPoison:
                case StatType.RandomSCPoison:
                    stat = StatType.PoisonResist;
                    break;
                case StatType.RandomMACFrozen:
                case StatType.RandomPADFrozen:
                case StatType.RandomSCFrozen:
                    stat = StatType.FreezingAttack;
                    break;
                case StatType.RandomMACDebuff:
                case StatType.RandomPADDebuff:
                case StatType.RandomSCDebuff:
                    stat = StatType.CounterAttack;
                    break;
                case StatType.RandomMACParalysis:
                case StatType.RandomPADParalysis:
                case StatType.RandomSCParalysis:
                    stat = StatType.SkillAttack;
                    break;
            }


            // The value is the last piece, parsed with the current culture; if it is not a number
            // the stat gets 1.
            if (!int.TryParse(split[^1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out int value))
            {
                value = 1;
            }
            Item.Stats.Add(stat, value);
        }

        // Redraws the item cell so the rebuilt stats show.
        ItemGrid.UpdateDisplay();

        // Equipment durability is not editable here: the box is disabled and only mirrors the
        // stored value divided by 1000, e.g. 15000 shows as 15. Other items take the box value as
        // their durability unchanged.
        if (Item.Info.IsEquipment)
        {
            DurabilityBox.Value = Item.Durability / 1000;
        }
        else
        {
            Item.Durability = DurabilityBox.Value;
        }
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            // The new item loads under Updating, so the box and text writes below do not run
            // UpdateDisplay part way through.
            case nameof(Item):
                Updating = true;
                ItemGrid.Items.Clear();

                if (Item != null)
                {
                    ItemGrid.Items.Add(Item);

                    // Equipment shows durability in thousands and locks both controls. Other items
                    // show the raw value, editable, under a label picked by item type.
                    if (Item.Info.IsEquipment)
                    {
                        DurabilityBox.Value = Item.Durability / 1000;
                        DurabilityLabel.IsEnabled = false;
                        DurabilityBox.IsEnabled = false;
                    }
                    else
                    {
                        switch (Item.Info.Type)
                        {
                            case ItemType.Torch:
                                DurabilityLabel.Text = "Purity";
                                break;
                            case ItemType.Pets:
                                DurabilityLabel.Text = "Quality";
                                break;
                            default:
                                DurabilityLabel.Text = "Durability";
                                break;
                        }
                        DurabilityBox.Value = Item.Durability;
                        DurabilityLabel.IsEnabled = true;
                        DurabilityBox.IsEnabled = true;
                    }
                }

                ItemGrid.UpdateDisplay();
                // Writes each stat as "description value", one per line. The five stats shared by
                // the Random groups are shown under their MAC name, so the text parses back to the
                // same stat. With no item the list is empty.
                StatList.Text = string.Join(Environment.NewLine, Item?.Stats.Values.Select(x =>
                {
                    StatType key;
                    switch (x.Key)
                    {
                        case StatType.CriticalDamageReduction:
                            key = StatType.RandomMACNegation;
                            break;
                        case StatType.PoisonResist:
                            key = StatType.RandomMACPoison;
                            break;
                        case StatType.FreezingAttack:
                            key = StatType.RandomMACFrozen;
                            break;
                        case StatType.CounterAttack:
                            key = StatType.RandomMACDebuff;
                            break;
                        case StatType.SkillAttack:
                            key = StatType.RandomMACParalysis;
                            break;
                        default:
                            key = x.Key;
                            break;
                    }

                    return $"{Scene.Envir.Language.GetEnumDescription(key)} {x.Value}";
                }) ?? []);
                Updating = false;
                break;
        }
    }
}
