/*
 * Holds the state of the in-game scene: the windows it can show, the automation objects, timers,
 * account values and castle-war data. Most windows are created on first access through the `field
 * ??=` backing field and then kept. A few are created again whenever the held instance has been
 * disposed. Account values go through SetProperty, and Gold also writes the inventory window's
 * gold label, so setting Gold creates that window if it does not exist yet.
 */
using DXLibrary;
using DXLibrary.Controls;
using Game.Envir;
using Game.Models;
using Game.Models.Automation;
using Game.Scenes.Game;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using static Game.Envir.GEnvir;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Game.Scenes
{
    public partial class GameScene : DXSceneControl
    {
        public GEnvir Envir { get; }

        /// <summary>
        /// Created on first read and then reused. The Envir value at that moment is passed to the
        /// constructor.
        /// </summary>
        public SettingsWindow SettingsWindow => field ??= new(this, Envir);
        /// <summary>
        /// Starts hidden; the object initializer runs before the instance is stored, so no caller
        /// sees it visible.
        /// </summary>
        public AutoSettingsWindow AutoSettingsWindow => field ??= new(this) { IsVisible = false };

        public MapControl MapControl { get; set; }
        public UserObject User { get; set; }

        public MainUI MainUI { get; set; }
        public InventoryWindow InventoryWindow => field ??= new InventoryWindow(this);
        public CharacterWindow CharacterWindow => field ??= new CharacterWindow(this);
        public StorageWindow StorageWindow => field ??= new StorageWindow(this);
        public ChatTabControl ChatTabControl => field ??= new ChatTabControl(this);
        public BeltWindow BeltWindow => field ??= new BeltWindow(this);
        public ChatSettingsWindow ChatSettingsWindow => field ??= new ChatSettingsWindow(this);
        #region Window Map

        public MiniMapWindow MiniMapWindow => field ??= new MiniMapWindow(this);
        public BigMapWindow BigMapWindow => field ??= new BigMapWindow(this);

        #endregion
        #region NPC Windows

        public QuestWindow QuestWindow => field ??= new QuestWindow(this);
        public QuestTrackerWindow QuestTrackerWindow => field ??= new QuestTrackerWindow(this);
        public AchievementWindow AchievementWindow => field ??= new AchievementWindow(this);
        public NPCMainWindow NPCMainWindow => field ??= new NPCMainWindow(this);
        public NPCBuyWindow NPCBuyWindow => field ??= new NPCBuyWindow(this);
        public NPCSellWindow NPCSellWindow => field ??= new NPCSellWindow(this);
        public NPCRepairWindow NPCRepairWindow => field ??= new NPCRepairWindow(this);

        #endregion

        #region Window Magic

        public MagicWindow MagicWindow => field ??= new MagicWindow(this);
        public MagicKeyWindow MagicKeyWindow => field ??= new MagicKeyWindow(this);
        /// <summary>
        /// Visibility is read from Settings.ShowMagicBar only when the bar is created; later
        /// changes to the setting do not reach it here.
        /// </summary>
        public MagicBarWindow MagicBarWindow => field ??= new MagicBarWindow(this) { IsVisible = Envir.Settings.ShowMagicBar };
        #endregion

        public TargetWindow TargetWindow => field ??= new TargetWindow(this);
        public BuffWindow BuffWindow => field ??= new BuffWindow(this);
        public GroupWindow GroupWindow => field ??= new GroupWindow(this);
        public GuildWindow GuildWindow => field ??= new GuildWindow(this);
        public GuildMemberWindow GuildMemberWindow => field ??= new GuildMemberWindow(this);
        public CollectionWindow CollectionWindow => field ??= new CollectionWindow(this);
        public AutoControlWindow AutoControlWindow => field ??= new AutoControlWindow(this);
        public RankingWindow RankingWindow => field ??= new RankingWindow(this);
        public InspectWindow InspectWindow => field ??= new InspectWindow(this);

        public MarketWindow MarketWindow => field ??= new MarketWindow(this);
        public MarketSellOrderWindow MarketSellOrderWindow => field ??= new MarketSellOrderWindow(this);
        /// <summary>
        /// This is the only settable window accessor here. Assigning null makes the next read build
        /// a fresh MarketPreOrderWindow.
        /// </summary>
        public MarketPreOrderWindow MarketPreOrderWindow { get => field ??= new MarketPreOrderWindow(this); set; }

        public MenuWindow MenuWindow => field ??= new MenuWindow(this);
        public MailWindow MailWindow => field ??= new MailWindow(this);
        public MailMessageWindow MailMessageWindow => field ??= new MailMessageWindow(this);

        public CraftWindow CraftWindow => field ??= new CraftWindow(this);
        public ItemFilterWindow ItemFilterWindow => field ??= new ItemFilterWindow(this);
        public GameStoreWindow GameStoreWindow => field ??= new GameStoreWindow(this);
        /// <summary>
        /// The pattern `is not { IsDisposed: false }` matches both null and a disposed window.
        /// Either way a new window is built and stored, so a closed and disposed DurabilityWindow
        /// is replaced on its next read instead of being returned dead.
        /// </summary>
        public DurabilityWindow DurabilityWindow => field is not { IsDisposed: false } ? (field = new DurabilityWindow(this)) : field;
        public HuntingLogWindow HuntingLogWindow => field is not { IsDisposed: false } ? (field = new HuntingLogWindow(this)) : field;
        public HeroWindow HeroWindow => field is not { IsDisposed: false } ? (field = new HeroWindow(this)) : field;
        public HeroInventoryWindow HeroInventoryWindow => field is not { IsDisposed: false } ? (field = new HeroInventoryWindow(this)) : field;
        public SocialWindow SocialWindow => field is not { IsDisposed: false } ? (field = new SocialWindow(this)) : field;
        public TradeWindow TradeWindow => field is not { IsDisposed: false } ? (field = new TradeWindow(this)) : field;

        #region Helper Items

        /// <summary>
        /// Plain public fields with no change notification. Each starts at DateTime.MinValue until
        /// assigned.
        /// </summary>
        public DateTime NPCTime, ItemUseTime, HealthPotionTime, ManaPotionTime, ToggleTime, TeleportationTime, RevivalTime, RecallTime;

        public DXAnimatedControl ObjectQuestIcon;

        public ItemSelection SelectedItem
        {
            get;
            set
            {
                // Returning early on the same selection skips two redundant grid redraws.
                if (field == value) return;

                // The previous selection is kept so both grids redraw. The grid losing the
                // highlight and the grid gaining it may differ, for example when moving a
                // selection from inventory to storage.
                var old = field;
                SetProperty(ref field, value);

                // Both redraw calls are null-conditional, so selecting from or clearing to null
                // redraws only the grid that exists.
                old?.Grid.UpdateDisplay();
                SelectedItem?.Grid.UpdateDisplay();
            }
        }

        public DXImageControl SelectedItemImage { get; set; }

        public DXControl InfoDisplayControl { get; set; }

        #endregion

        #region Automation Systems
        /// <summary>
        /// These automation members and modes are plain auto-properties. Unlike Gold or Fame they
        /// raise nothing through SetProperty when changed.
        /// </summary>
        public AutoMove AutoMove { get; set; }
        public AutoAttack AutoAttack { get; set; }
        public AutoTown AutoTown { get; set; }
        public AutoConsumables AutoConsumables { get; set; }
        public bool AutoPlay { get; set; }
        public AttackMode AttackMode { get; set; }
        public PetMode PetMode { get; set; }
        #endregion

        #region Account Info

        public long Gold
        {
            get;
            // The label is updated only when SetProperty reports a change. The "n0" format adds
            // group separators and no decimals, so 1234567 shows as "1,234,567" under an en-US
            // culture.
            set { if (SetProperty(ref field, value)) InventoryWindow.GoldLabel.Text = value.ToString("n0"); }
        }
        public long GameGold
        {
            get;
            // Stored with change notification only; no control is updated from here.
            set => SetProperty(ref field, value);
        }

        public bool AccountBuff
        {
            get;
            set => SetProperty(ref field, value);
        }

        #endregion

        public long Fame
        {
            get;
            set => SetProperty(ref field, value);
        }

        #region Mouse Item
        /// <summary>
        /// The item under the mouse pointer, distinct from SelectedItem; setting it rebuilds the
        /// hover description but does not redraw any grid here.
        /// </summary>
        public ItemSelection MouseItem
        {
            get;
            // The hover display is rebuilt only when SetProperty reports a new value. Assigning
            // the same selection again does nothing.
            set { if (SetProperty(ref field, value)) CreateItemDisplayControl(); }
        }

        private MagicInfo _mouseMagic;
        private GuildSkillInfo _mouseGuildSkill;
        #endregion

        public DXMessageBoxControl DeathMessageBox;

        #region Castle War

        /// <summary>
        /// The castle-war flag, map and bounds are plain fields set independently of each other.
        /// Code reading the bounds should check CastleWarActive and CastleWarZoneMap together with
        /// them.
        /// </summary>
        public bool CastleWarActive;
        public MapInfo CastleWarZoneMap;
        public Rectangle CastleWarZoneBounds;

        #endregion
    }
}
