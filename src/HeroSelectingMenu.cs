/*
 * Radial menu of up to eight placeable skills shown beside a hero. OpenItemMenu activates the
 * menu, attaches it to the hero and fills skillSlotMap from the hero's unlocked skills. It then
 * draws each filled slot's sprite, facing and ban state. ItemMenuMove turns stick input into a
 * slot selection and refreshes the name and cost readout, and GetSelectedSkill returns the chosen
 * skill. Awake builds itemDisplaysMap, and skillSlotMap exists only after InitializeItems, so
 * movement and rendering need OpenItemMenu to have run first.
 */
using UnityEngine;
using System.Collections.Generic;
public class HeroSelectingMenu : MonoBehaviour {
	/// <summary>
	/// Slots fill in enum order. The four straight slots therefore take the first four qualifying
	/// skills and the diagonals take the next four. MaxNumSlots is the slot count, and None means
	/// nothing is selected.
	/// </summary>
	public enum MenuSlot {
		None = -1,
		Up = 0,
		Right,
		Down,
		Left,
		UpRight,
		DownRight,
		DownLeft,
		UpLeft,
		MaxNumSlots,
	}

	/// <summary>
	/// Vertical distance between cost rows cloned below the template icon and text.
	/// </summary>
	private const float kCostSpacingY = 0.65f;

	public HeroItemDisplay menuUp;
	public HeroItemDisplay menuRight;
	public HeroItemDisplay menuDown;
	public HeroItemDisplay menuLeft;
	public HeroItemDisplay menuUpRight;
	public HeroItemDisplay menuDownRight;
	public HeroItemDisplay menuDownLeft;
	public HeroItemDisplay menuUpLeft;

	public TextMesh itemNameText;
	public TextMesh itemCostText;
	public SpriteRenderer itemCostIcon;

	/// <summary>
	/// Both maps hold a key for every slot from Up to UpLeft and never for None. A skillSlotMap
	/// value is null when the slot is empty.
	/// </summary>
	protected Dictionary<MenuSlot, HeroItemDisplay> itemDisplaysMap;
	protected Dictionary<MenuSlot, SkillData> skillSlotMap; 
	protected bool _isOpen = false;
	protected Hero _hero;

	public bool isOpen { get { return _isOpen; } }

	/// <summary>
	/// Index 0 is the inspector's template row. ShowBuildingDetail appends clones as needed and
	/// never removes them.
	/// </summary>
	protected List<TextMesh> _itemCostTexts = new List<TextMesh>();
	protected List<SpriteRenderer> _itemCostIcons = new List<SpriteRenderer>();

	/// <summary>
	/// The selected slot in the menu.
	/// </summary>
	protected MenuSlot selectedSlot = MenuSlot.None;

	void Awake() {
		itemDisplaysMap = new Dictionary<MenuSlot, HeroItemDisplay>();

		itemDisplaysMap[MenuSlot.Up] = menuUp;
		itemDisplaysMap[MenuSlot.Right] = menuRight;
		itemDisplaysMap[MenuSlot.Down] = menuDown;
		itemDisplaysMap[MenuSlot.Left] = menuLeft;
		itemDisplaysMap[MenuSlot.UpRight] = menuUpRight;
		itemDisplaysMap[MenuSlot.DownRight] = menuDownRight;
		itemDisplaysMap[MenuSlot.DownLeft] = menuDownLeft;
		itemDisplaysMap[MenuSlot.UpLeft] = menuUpLeft;

		_itemCostTexts.Add(itemCostText);
		_itemCostIcons.Add(itemCostIcon);

		// default selectedSlot
		selectedSlot = MenuSlot.None;

		// Always disable first on awake.
		gameObject.SetActive(_isOpen);
	}

	public void OpenItemMenu(Hero hero) {
		_hero = hero;

		_isOpen = true;
		gameObject.SetActive(_isOpen);

		Transform menuBaseXform = transform;

		// The scale is copied from the prefab, and SetParent keeps world position and scale, so
		// the menu keeps its size and placement under the hero.
		menuBaseXform.localScale = HeroManager.S.itemMenuPrefab.transform.localScale;
		menuBaseXform.position = _hero.itemMenuPosition.position;
		menuBaseXform.SetParent(_hero.transform, true);

		// Slots must be filled first because RerenderMenu reads skillSlotMap for every slot.
		InitializeItems();
		RerenderMenu(hero.direction);

		MusicManager.S.PlayShot(MusicManager.S.sfx_menuOpen);
	}

	public void CloseItemMenu() {
		MusicManager.S.PlayShot(MusicManager.S.sfx_menuClose);

		ClearMenu();
		_hero = null;

		_isOpen = false;
		gameObject.SetActive(_isOpen);
	}

	protected void InitializeItems() {
		selectedSlot = MenuSlot.None;

		// A new map on each opening, so skills unlocked since the last opening appear.
		skillSlotMap = new Dictionary<MenuSlot, SkillData>();

		Dictionary<short, SkillData> idToDataMap = InventoryManager.GetSkillIDToDataMap();
		List<short> unlockedSkillIDs = InventoryManager.GetUnlockedSkillIDs(_hero.GetHeroType());

		// skillID is one cursor shared by all slots, so each unlocked ID is used at most once.
		// Only place-item skills with an empty fusionRecipe qualify. For example, with unlocked
		// [a, b, c] where b is not a PlaceItemSkill, Up gets a, Right gets c, and the other six
		// slots stay null.
		int maxSkillID = unlockedSkillIDs.Count;
		int skillID = 0;

		// Insert each skill in order on the menu
		for (int slot = 0, maxNumSlots = (int) MenuSlot.MaxNumSlots; slot < maxNumSlots; slot++) {
			SkillData state = null;
			while (skillID < maxSkillID) {
				short sid = unlockedSkillIDs[skillID];
				skillID++;
				var placeSkill = idToDataMap[sid] as PlaceItemSkill;
				if (placeSkill != null && placeSkill.fusionRecipe.Length == 0) {
					state = placeSkill;
					break;
				}
			}

			skillSlotMap[(MenuSlot) slot] = state;
		}
	}

	public void UpdateSelectedItem(int num) {
	}

	protected void RerenderMenu(Directions direction) {
		DataManager dataManager = DataManager.Instance;

		int maxNumSlots = (int) MenuSlot.MaxNumSlots;
		for (int slot = 0; slot < maxNumSlots; slot++) {
			MenuSlot ms = (MenuSlot) slot;
			SkillData state = skillSlotMap[ms];
			if (state == null) {
				continue;
			}

			HeroItemDisplay item = itemDisplaysMap[ms];
			item.SetSprite(state.sprite);

			// Mirroring happens only when the x scale's sign disagrees with the facing, so
			// repeated renders never flip it back.
			Transform xform = item.spriteTransform;
			if ((direction == Directions.LEFT && xform.localScale.x > 0) ||
				(direction == Directions.RIGHT && xform.localScale.x < 0)) {
				xform.localScale = Vector3.Scale(xform.localScale, new Vector3(-1, 1, 1));
			}

			// A place-item skill is banned when any required resource is short, or when the hero
			// already has itemLimit of it placed. The limit is checked inside the cost loop, so a
			// skill with no required items is not banned by its limit.
			bool banned = false;
			if (state is SubAbilitySkill) {
				banned = true;
			} else if (state is PlaceItemSkill) {
				var pItem = state as PlaceItemSkill;

				foreach (var cost in state.requiredItems) {
					if (cost.itemCostAmount > dataManager.GetResourceAmount(cost.itemCostType)
							|| _hero.GetPlacedItemCount(state.id) >= pItem.itemLimit) {
						banned = true;
						break;
					}
				}
			}

			item.SetBan(banned);
		}
	}
		
	protected void ShowBuildingDetail() {
		// None is never a map key, so it becomes null before any lookup.
		SkillData skillState = selectedSlot == MenuSlot.None ? null : skillSlotMap[selectedSlot];
		if (skillState == null) {
			itemNameText.text = string.Empty;
			itemCostText.text = string.Empty;
		} else {
			itemNameText.text = skillState.GetDisplayName();

			var dataManager = DataManager.Instance;
			int numRequirements = skillState.requiredItems.Count;
			for (int i = 0; i < numRequirements; i++) {
				// Because i rises by one, i equals the row count exactly when row i is missing.
				// With one row and three requirements, clones are made at i = 1 and i = 2, placed
				// 0.65 and 1.3 units below the template.
				if (i == _itemCostIcons.Count) {
					Vector3 offset = Vector3.down * i * kCostSpacingY;

					GameObject obj = GameObject.Instantiate(itemCostIcon.gameObject);
					obj.name = itemCostIcon.name + i;
					obj.transform.SetParent(itemCostIcon.transform.parent, false);
					obj.transform.position = itemCostIcon.transform.position + offset;

					_itemCostIcons.Add(obj.GetComponent<SpriteRenderer>());

					obj = GameObject.Instantiate(itemCostText.gameObject);
					obj.name = itemCostText.name + i;
					obj.transform.SetParent(itemCostText.transform.parent, false);
					obj.transform.position = itemCostText.transform.position + offset;

					_itemCostTexts.Add(obj.GetComponent<TextMesh>());
				}

				ItemCost cost = skillState.requiredItems[i];
				// Red text marks a cost the player cannot currently pay.
				bool hasItem = cost.itemCostAmount <= dataManager.GetResourceAmount(cost.itemCostType);

				_itemCostTexts[i].text = "  -" + cost.itemCostAmount;
				_itemCostTexts[i].color = hasItem ? Color.white : Color.red;

				_itemCostIcons[i].sprite = MenuManager.S.GetSpriteForResourceType(cost.itemCostType);
				_itemCostIcons[i].gameObject.SetActive(true);
			}

			// Hides rows left over from a skill with more costs.
			for (int i = numRequirements; i < _itemCostIcons.Count; i++) {
				_itemCostTexts[i].text = string.Empty;
				_itemCostIcons[i].gameObject.SetActive(false);
			}
		}
	}

	private void ClearMenu() {
		if (selectedSlot != MenuSlot.None) {
			selectedSlot = MenuSlot.None;
			itemNameText.text = string.Empty;
			for (int i = 0; i < _itemCostIcons.Count; i++) {
				_itemCostTexts[i].text = string.Empty;
				_itemCostIcons[i].gameObject.SetActive(false);
			}
		}

		foreach (HeroItemDisplay itemDisplay in itemDisplaysMap.Values) {
			itemDisplay.Reset();
		}
	}

	/// <summary>
	/// Moves the Selected item in the item menu.
	/// </summary>
	/// <param name="axis">Player axis input.</param>
	public void ItemMenuMove(
		Vector2 axis, HeroAudio heroAudio
	) {		
		// Input with both axes within 0.4 is ignored, so stick noise never moves the cursor.
		float deadZone = 0.4f;
		bool horizontalMoved = Mathf.Abs(axis.x) > deadZone;
		bool verticalMoved = Mathf.Abs(axis.y) > deadZone;

		if (!horizontalMoved && !verticalMoved) {
			return;
		}

		MenuSlot lastSelectedSlot = selectedSlot;

		// Vertical input takes priority. A diagonal is chosen only when both axes pass the dead
		// zone and that slot holds a skill; otherwise the straight up or down slot is tried. If
		// the target slot is empty the selection stays. For example, (0.9, 0.5) with UpRight empty
		// picks Up if it is filled.
		if (verticalMoved && axis.y > 0.0f) {
			if (horizontalMoved && axis.x > 0 && skillSlotMap[MenuSlot.UpRight] != null) {
				selectedSlot = MenuSlot.UpRight;
			} else if (horizontalMoved && axis.x < 0 && skillSlotMap[MenuSlot.UpLeft] != null) {
				selectedSlot = MenuSlot.UpLeft;
			} else if (skillSlotMap[MenuSlot.Up] != null) {
				selectedSlot = MenuSlot.Up;
			}
		} else if (verticalMoved && axis.y < 0) {
			if (horizontalMoved && axis.x > 0 && skillSlotMap[MenuSlot.DownRight] != null) {
				selectedSlot = MenuSlot.DownRight;
			} else if (horizontalMoved && axis.x < 0 && skillSlotMap[MenuSlot.DownLeft] != null) {
				selectedSlot = MenuSlot.DownLeft;
			} else if (skillSlotMap[MenuSlot.Down] != null) {
				selectedSlot = MenuSlot.Down;
			}
		} else if (axis.x > 0 && skillSlotMap[MenuSlot.Right] != null) {
			selectedSlot = MenuSlot.Right;
		} else if (axis.x < 0 && skillSlotMap[MenuSlot.Left] != null) {
			selectedSlot = MenuSlot.Left;
		}

		if (lastSelectedSlot != selectedSlot) {
			if (lastSelectedSlot != MenuSlot.None) {
				itemDisplaysMap[lastSelectedSlot].SetSelected(false);
			}

			// Play coursor move sound.
			{
				var mm = MusicManager.S;
				string sfx_cursor = string.Empty;
				// Because x > 0 is tested first, an up-right move plays the down-right sound.
				if (axis.x > 0 || axis.y < 0) {
					sfx_cursor = mm.sfx_cursorDownRight;
				} else {
					sfx_cursor = mm.sfx_cursorUpLeft;
				}
				mm.PlayShot(sfx_cursor, transform.position);
			}

			// Every assignment above targets a filled slot and the value changed, so selectedSlot
			// is never None here.
			itemDisplaysMap[selectedSlot].SetSelected(true);
			ShowBuildingDetail();
		}
	}

	/// <summary>
	/// Returns null when nothing is selected, since None is never a key.
	/// </summary>
	public SkillData GetSelectedSkill() {
		if (skillSlotMap.ContainsKey(selectedSlot)) {
			return skillSlotMap[selectedSlot];
		}

		return null;
	}
}
