/*
 * Shows one quest as a row in a list: its name, a description chosen from the quest type and its
 * targets, the reward items the player's class can use, a progress line, a track checkbox and one
 * action button. Assigning Item raises a property change that OnPropertyChanged turns into
 * UpdateDisplay and UpdateColour, which rebuild every label, the icon and the reward grid from
 * that quest. The button click and UpdateDisplay test the quest's client state in the same order
 * (not accepted, task count reached, otherwise in progress), so the button's caption always
 * matches the request it sends. Accept, turn-in, abandon and tracking are sent as messages queued
 * on Scene.Envir. The row's background is recomputed whenever the mouse enters or leaves it or
 * focus changes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using DXLibrary.Envir;
using DXLibrary.Enums;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Models;
using Shared.Network.Game;
using Color = System.Drawing.Color;

namespace Game.Scenes.Game;

/// <summary>
/// Row control bound to a QuestInfo through Item; an owning list box can assign different quests to
/// the same instance, and each assignment redraws the whole row.
/// </summary>
public class QuestInfoListItem : DXControl, IDXListBoxItem<QuestInfo>
{
	public GameScene Scene { get; }
	
	/// <summary>
	/// Hides the base Item with a QuestInfo-typed one; assignments go through SetProperty, whose
	/// change notification reaches OnPropertyChanged below and rebuilds the row.
	/// </summary>
	public new QuestInfo Item
	{
		get => field;
		set => SetProperty(ref field, value);
	}

	public bool Selected
	{
		get => field;
		set => SetProperty(ref field, value);
	}

	/// <summary>
	/// When false, UpdateColour keeps the background empty even while the mouse is over the row.
	/// </summary>
	public bool CanUpdateColour { get; set; } = true;
	
	public ItemGridControl ItemGrid;
	public DXLabelControl NameLabel, DescriptionLabel;
	public DXAnimatedControl Icon;
	
	public DXLabelControl RepeatLabel;
	public DXLabelControl ProgressLabel;
	public DXButtonControl ActionButton;
	public DXCheckControl TrackQuestCheck;
	
	public QuestInfoListItem(DXControl parent, GameScene scene) : base(parent)
	{
		Scene = scene;
		Height = 90;
		
		// The icon loops two frames starting at StartIndex, switching every 400 ms; UpdateDisplay
		// replaces StartIndex to match the quest's state.
		Icon = new DXAnimatedControl(this)
		{
			X = 10,
			YPercent = 0.5f,
			YPivot = 0.5f,

			FrameCount = 2,
			StartIndex = 240,
			FrameInterval = TimeSpan.FromMilliseconds(400),
			Loop = true,
			IsInteractable = false,
		};
		
		// X depends on Icon's area, so the icon must be created and placed before this label.
		NameLabel = new DXLabelControl(this)
		{
			X = Icon.Area.Right + 10,
			Y = 5,
			Height = 20,
			TextYPercent = 0.5f,
			TextYPivot = 0.5f,
			FontColour = System.Drawing.Color.Yellow,
			IsInteractable = false,
		};

		DescriptionLabel = new DXLabelControl(this);
		// CopyFrom runs before the overrides below, otherwise it would overwrite the white colour
		// and the lower Y.
		DescriptionLabel.CopyFrom(NameLabel);
		DescriptionLabel.FontColour = Color.White;
		DescriptionLabel.Y = NameLabel.Area.Bottom;
		
		// XPercent and XPivot of 1 anchor the button's right edge to the row's right edge, and X
		// of -10 leaves a 10 px margin.
		ActionButton = new DXButtonControl(this)
		{
			X = -10,
			Y = 10,
			XPercent = 1,
			XPivot = 1,
			Width = 120,
			Height = 24,
			Index = 13,
			Slice = new DXSlice(10),
			LabelTranslationKey = LanguageKey.StartQuest,
		};
		ActionButton.MouseClick += ActionButtonOnMouseClick;

		// X works out to -10 - 120 - 5 = -135, so the checkbox's right edge sits 5 px left of the
		// button. CanCheck is false, and the click handler sets Checked itself from the quest's
		// Track flag.
		TrackQuestCheck = new DXCheckControl(this)
		{
			X = -10 - ActionButton.Width - 5,
			Y = 10,
			XPercent = 1,
			XPivot = 1,
			Width = 24,
			Text = "Track",
			CanCheck = false,
		};
		TrackQuestCheck.MouseClick += TrackQuestCheckOnMouseClick;
		
		// Read-only reward strip anchored 10 px in from the bottom-right corner, one row of four
		// slots.
		ItemGrid = new ItemGridControl(this, scene)
		{
			X = -10,
			Y = -10,
			XPercent = 1,
			XPivot = 1,
			YPercent = 1,
			YPivot = 1,
			GridType = GridType.None,
			GridWidth = 4,
			GridHeight = 1,
			GridLength = 4,
			ReadOnly = true,
		};
		ItemGrid.ScrollBar.IsVisible = false;
		ItemGrid.ListMode = true;
		
		RepeatLabel = new DXLabelControl(this);
		
		ProgressLabel = new DXLabelControl(this);
		// Copies the description label's font and X, then the next three lines re-anchor it so its
		// bottom edge sits 10 px above the row's bottom.
		ProgressLabel.CopyFrom(DescriptionLabel);
		ProgressLabel.Y = -10;
		ProgressLabel.YPercent = 1;
		ProgressLabel.YPivot = 1;
		ProgressLabel.TranslationKey = LanguageKey.QuestStatus;
		
	}

	/// <summary>
	/// Picks the request from the same state checks UpdateDisplay uses for the caption: no accepted
	/// client quest sends QuestAccept, progress at or above TaskCount sends QuestComplete,
	/// otherwise a yes/no prompt is shown before abandoning.
	/// </summary>
	private void ActionButtonOnMouseClick(object? sender, MouseEventArgs e)
	{
		if (Item == null)
			return;

		// The property pattern also matches a null ClientQuest, so a quest the client holds no
		// state for is treated as not yet accepted.
		if (Item.ClientQuest is not { IsAccepted: true })
		{
			Scene.Envir.Enqueue(new QuestAccept
			{
				QuestId = Item.Id,
			});
		}
		else if (Item.ClientQuest.Progress >= Item.TaskCount)
		{
			Scene.Envir.Enqueue(new QuestComplete
			{
				QuestId = Item.Id,
			});
		}
		else
		{
			// Nothing is sent on No; only YesAction queues the abandon request.
			var messageBox = new DXMessageBoxControl(Scene, LanguageKey.AbandonQuestTitle, LanguageKey.AbandonQuestPrompt, DXMessageButton.YesNo);
			// The quest Id is taken when the box opens, so if this list item is given another
			// quest while the prompt is open, the abandon request still names the chosen quest.
			var questId = Item.Id;
			messageBox.YesAction = () =>
			{
				Scene.Envir.Enqueue(new QuestAbandon
				{
					QuestId = questId,
				});
			};
		}
	}

	/// <summary>
	/// Tracking needs client state, so rows whose quest has no ClientQuest ignore the click.
	/// </summary>
	private void TrackQuestCheckOnMouseClick(object? sender, MouseEventArgs e)
	{
		if (Item is not { ClientQuest: not null })
			return;

		// The flag is flipped locally and the checkbox updated right away, then the new value is
		// sent, so the row shows the change without waiting for a reply.
		Item.ClientQuest.Track = !Item.ClientQuest.Track;
		TrackQuestCheck.Checked = Item.ClientQuest.Track;

		Scene.Envir.Enqueue(new QuestTrack
		{
			QuestId = Item.Id,
			Track = Item.ClientQuest.Track,
		});
	}

	/// <summary>
	/// Rebuilds the whole row from Item: name, type-specific description, reward grid, track state,
	/// then the icon, button and progress text for one of four states.
	/// </summary>
	public void UpdateDisplay()
	{
		if (Item == null)
			return;
		
		NameLabel.Text = Scene.Envir.Language.GetName(Item);

		// Each case finds the first target carrying the reference it needs, and uses the
		// single-target text only when there is exactly one target and it has that reference. For
		// example, PickUp with one target item and TaskCount 5 passes {5, item name}; with two
		// targets it passes only {5} to the multiple-target text.
		switch (Item.QuestType)
		{
			case QuestType.KillMonster:
			{
				var monster = Item.Targets.FirstOrDefault(x => x.Monster != null)?.Monster;
				if (Item.Targets.Count == 1 && monster != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_KillMonster_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(monster) };
				}
				else
				{
					// The key is cleared and parameters emptied so the raw description text is
					// shown as is, not a translated template.
					DescriptionLabel.TranslationKey = LanguageKey.None;
					DescriptionLabel.TranslationParameters = Array.Empty<object>();
					DescriptionLabel.Text = Item.Description;
				}
			} break;
			case QuestType.PickUp:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_PickUpAny_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_PickUpAny_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.PickUpSpecific:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_PickUpSpecific_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_PickUpSpecific_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.SmashToPickUp:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_SmashToPickUp_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_SmashToPickUp_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.SmashToPickUpSpecific:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_SmashToPickUpSpecific_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_SmashToPickUpSpecific_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.WinGame:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_WinGame_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_WinGame_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.LoseGame:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_LoseGame_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_LoseGame_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.DrawGame:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_DrawGame_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_DrawGame_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.StartGame:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_StartGame_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_StartGame_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.NPCTalk:
			{
				var npcRespawn = Item.Targets.FirstOrDefault(x => x.NPCRespawn != null)?.NPCRespawn;
				if (Item.Targets.Count == 1 && npcRespawn != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_NPCTalk_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(npcRespawn) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_NPCTalk_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.MonsterHuntMap:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_MonsterHuntMap_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_MonsterHuntMap_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.TreasureHuntMap:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_TreasureHuntMap_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_TreasureHuntMap_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.RandomHuntMap:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_RandomHuntMap_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_RandomHuntMap_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			case QuestType.DecipherItem:
			{
				var itemInfo = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
				if (Item.Targets.Count == 1 && itemInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_DecipherItem_Single;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount, Scene.Envir.Language.GetName(itemInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_DecipherItem_Multiple;
					DescriptionLabel.TranslationParameters = new object[] { Item.TaskCount };
				}
			} break;
			// Die texts take the map name alone, with no task count.
			case QuestType.Die:
			{
				var mapInfo = Item.Targets.FirstOrDefault(x => x.Map != null)?.Map;
				if (Item.Targets.Count == 1 && mapInfo != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_Die_Single;
					DescriptionLabel.TranslationParameters = new object[] { Scene.Envir.Language.GetName(mapInfo) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_Die_Multiple;
					DescriptionLabel.TranslationParameters = Array.Empty<object>();
				}
			} break;
			case QuestType.OpenWindow:
			{
				// Window is an enum, so the null-conditional yields a nullable value that is null
				// only when no target has a window other than None.
				var windowType = Item.Targets.FirstOrDefault(x => x.Window != WindowType.None)?.Window;
				if (Item.Targets.Count == 1 && windowType != null)
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_OpenWindow_Single;
					DescriptionLabel.TranslationParameters = new object[] { Scene.Envir.Language.GetEnumDescription(windowType) };
				}
				else
				{
					DescriptionLabel.TranslationKey = LanguageKey.QuestDescription_OpenWindow_Multiple;
					DescriptionLabel.TranslationParameters = Array.Empty<object>();
				}
			} break;
			default:
				DescriptionLabel.TranslationKey = LanguageKey.None;
				break;
		}

		// The grid is emptied first so rewards from a quest shown earlier in this row do not
		// remain.
		ItemGrid.Items.Clear();
		foreach (QuestRewardInfo reward in Item.Rewards)
		{
			// Rewards with no item, or meant for a class other than the user's, get no slot.
			if (reward.Item == null || !Functions.IsCorrectClass(Scene.User.Class, reward.RequiredClass)) 
				continue;
			
			// Each shown reward becomes a bound UserItem carrying the reward's amount and stats,
			// used only for display in the read-only grid.
			ItemGrid.Items.Add(new UserItem(reward.Item)
			{
				Amount = reward.Amount,
				IsBound = true,
				Stats = new Stats(reward.Stats)
			});
		}
		// Refreshes the grid after its item list has been rebuilt.
		ItemGrid.UpdateDisplay();

		TrackQuestCheck.Checked = Item.ClientQuest?.Track ?? false;
		if (Item.ClientQuest is not { IsAccepted: true })
		{
			ActionButton.IsVisible = true;
			Icon.IsVisible = true;
			ActionButton.LabelTranslationKey = LanguageKey.StartQuest;
			// Frame choice goes repeatable first, then side quest, then default, so a repeatable
			// side quest uses 250, not 255.
			Icon.StartIndex = Item.Repeatable != QuestRepeat.None ? 250 : Item.Category == QuestCategory.Side ? 255 : 245;
			// No status text before the quest is accepted.
			ProgressLabel.TranslationKey = LanguageKey.None;
		}
		else if (Item.ClientQuest.IsCompleted)
		{
			// A completed quest needs no action, so the button and icon are hidden and the status
			// reads Complete.
			ActionButton.IsVisible = false;
			Icon.IsVisible = false;
			ActionButton.LabelTranslationKey = LanguageKey.None;
			ProgressLabel.TranslationParameters = new object[] { "Complete" };
			ProgressLabel.TranslationKey = LanguageKey.QuestStatus;
		}
		else if (Item.ClientQuest.Progress >= Item.TaskCount)
		{
			ActionButton.IsVisible = true;
			Icon.IsVisible = true;
			ActionButton.LabelTranslationKey = LanguageKey.TurnInQuest;
			ProgressLabel.TranslationParameters = new object[] { "100%" };
			Icon.StartIndex = Item.Repeatable != QuestRepeat.None ? 252 : Item.Category == QuestCategory.Side ? 257 : 247;
			ProgressLabel.TranslationKey = LanguageKey.QuestStatus;
		}
		else
		{
			ActionButton.IsVisible = true;
			Icon.IsVisible = true;
			ActionButton.LabelTranslationKey = LanguageKey.AbandonQuest;
			Icon.StartIndex = 240;
			// A task count of 0 counts as fully done. For example, progress 3 of 4 gives 0.75,
			// which p0 formats as a whole percentage, 75 percent; Math.Min keeps the ratio at most
			// 1.
			var progress = Item.TaskCount > 0 ? Math.Min(1d, (double)Item.ClientQuest.Progress / Item.TaskCount) : 1d;
			ProgressLabel.TranslationParameters = new object[] { progress.ToString("p0") };
			ProgressLabel.TranslationKey = LanguageKey.QuestStatus;
		}
	}

	/// <summary>
	/// An Item change rebuilds the content and the colour; a Selected change only recomputes the
	/// colour.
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

	/// <summary>
	/// The highlight depends only on whether this row is the manager's current mouse control, and
	/// is applied only when the row has a quest and CanUpdateColour is true.
	/// </summary>
	private void UpdateColour()
	{
		if (Item is null || !CanUpdateColour)
		{
			BackColour = Color.Empty;
		}
		else
		{
			if (Manager.MouseControl == this)
			{
				BackColour = Color.FromArgb(64, 32, 32);
			}
			else
			{
				BackColour = Color.Empty;
			}
		}
	}

	/// <summary>
	/// Recomputes the highlight after the base handler has run for the mouse entering.
	/// </summary>
	public override void OnMouseEnter()
	{
		base.OnMouseEnter();

		UpdateColour();
	}

	/// <summary>
	/// Recomputes the highlight after the base handler has run, so it can clear once the mouse has
	/// left.
	/// </summary>
	public override void OnMouseLeave()
	{
		base.OnMouseLeave();

		UpdateColour();
	}
	/// <summary>
	/// Focus changes also recompute the background, again after the base handler.
	/// </summary>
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
}
