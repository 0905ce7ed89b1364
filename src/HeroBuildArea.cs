/*
 * Runs a hero's build mode: an item preview sits on a square grid of tiles, the player moves or
 * flips it, and each tile is tinted by whether it can take the item. Show must run before Update,
 * since Update reads the hero it stores; Hide undoes it. Tile states come from a physics overlap
 * box plus a downward raycast, are stored per tile by UpdateValidTilePositions, and are read back
 * for the preview cell by row-major index. DoFusionSequence is a coroutine that whites out an
 * existing building over time and then replaces it with a new one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroBuildArea : MonoBehaviour
{
	/// <summary>
	/// Half-extent of each tile's overlap box, so the check covers a 0.5 by 0.5 square around the
	/// tile centre.
	/// </summary>
	public static Vector2 overlapCheckSize = Vector2.one * 0.25f;
	
	public GameObject tilePrefab;
	public GameObject fusionEffectPrefab;
	public Shader whiteoutShader;
	public SpriteRenderer itemPreview;
	public Transform tilesParent;

	public GameObject fusionProgressBarPrefab;
	public LayerMask cantBuildAreaMask;
	
	public Color itemPreviewColor = new Color(1f, 1f, 1f, 0.75f);
	public Color invalidItemColor = Color.red;
	public Color invalidTileColor = Color.red;
	public Vector2 fusionProgressBarOffset = Vector2.one;
	public float fusionProgressFadeDuration = 0.2f;

	[LocalizedTextID]
	public string notEnoughResourcesTextID;
	[LocalizedTextID]
	public string debrisTextID;
	[LocalizedTextID]
	public string reachedLimitTextID;

	private Vector2 _itemPreviewPosition;
	private List<SpriteRenderer> _tileSprites;
	/// <summary>
	/// Kept parallel to _tileSprites by index; each entry holds the last state computed by
	/// UpdateValidTilePositions.
	/// </summary>
	private List<TilePositionState> _isTilePositionValid;
	private Color _originalTileColor;
	/// <summary>
	/// Starts at 3, so SetGridSize(3) returns early and the child tiles keep their authored layout.
	/// </summary>
	private int _size = 3;
	/// <summary>
	/// Written by UpdateCanAffordItem and read by UpdateValidTilePositions, which tints every tile
	/// invalid while this is false.
	/// </summary>
	private bool _canAffordItem = true;
	
	private CameraMain activeCam;
	private SpriteRenderer blackBG;
	private bool isTimeStopped;
	private Hero _hero;
	private Directions _itemDirection;
	private BuildAreaUI _buildAreaUI;

	public Directions itemDirection { get { return _itemDirection; } }
	
	public enum TilePositionState
	{
		NotSet = 0,
		Valid = 1,
		CantBuildArea = 2,
		Mist = 3,
		GroundCollision = 4,
	}

	
	void Awake()
	{
		// The existing child renderers form the starting tile pool; SetGridSize only appends to
		// it.
		_tileSprites = new List<SpriteRenderer>(tilesParent.GetComponentsInChildren<SpriteRenderer>());

		// Read from the prefab's shared material so valid tiles can be restored to it after being
		// tinted through their own material instances.
		_originalTileColor = tilePrefab.GetComponent<SpriteRenderer>().sharedMaterial.GetColor("_TintColor");

		_isTilePositionValid = new List<TilePositionState>();
		// One NotSet entry per existing tile keeps both lists the same length.
		for (int i = 0, count = _tileSprites.Count; i < count; i++)
		{
			_isTilePositionValid.Add(TilePositionState.NotSet);
		}
	}

	void Start()
	{
		// A mask of 0 selects no layers, so an unset mask falls back to ground for the
		// CantBuildArea raycast.
		if (cantBuildAreaMask == 0)
		{
			cantBuildAreaMask = Layers.GroundMask;
		}
	}

	public void Show(Hero hero, Directions direction)
	{
		_hero = hero;
		
		// Setup initial build position & direction
		_itemDirection = direction;
		itemPreview.flipX = _itemDirection == Directions.LEFT;

		// Time is only stopped in single-player; the MENU state pushed here is popped in Hide, and
		// isTimeStopped records that a pop is owed.
		if (HeroManager.S.stopTimeForBuildArea && InputManager.S.playerCount == 1)
		{
			// Show dark background for build area
			activeCam = CameraManager.S.GetActiveCamera();
			
			// BlackBG is shared between all cameras, so don't show blackBG if the screen is split
			if (!CameraManager.S.GetIsScreenSplit())
			{
				// NOTE: this assumes hero is always closest to the first camera
				blackBG = activeCam.blackBG;
				blackBG.color = Color.black;
				blackBG.enabled = true;
			}

			// Must stay balanced with the PopGameState in Hide.
			GameManager.S.PushGameState(GameStatuses.MENU);
			isTimeStopped = true;
		}

		// SetItem calls into this UI, so SetItem must follow Show.
		_buildAreaUI = MenuManager.S.GetBuildAreaUI(hero.playerIndex);

		MusicManager.S.PlayShot(MusicManager.S.sfx_menuOpen);
		
		// Activate the build area
		gameObject.SetActive(true);
	}
	
	public void Hide()
	{
		_hero = null;
		
		// Skipped when Show did not push a state, so an unmatched PopGameState never happens.
		if (isTimeStopped)
		{
			if (blackBG != null)
			{
				// Hide the dark background
				blackBG.enabled = false;
			}
			
			// Set time scale back to 1
			GameManager.S.PopGameState();
			isTimeStopped = false;
		}

		if (_buildAreaUI != null)
		{
			_buildAreaUI.gameObject.SetActive(false);
			_buildAreaUI = null;
		}

		// Hide the tutorial text that is shown when an item can't be built
		MenuManager.S.GetSubtitleUI().HideTutorialText();

		MusicManager.S.PlayShot(MusicManager.S.sfx_menuClose);
		
		// Play all deactivate events and disable
		gameObject.SetActive(false);
	}

	void Update()
	{
		InputManager input = InputManager.S;
		
		// Only one branch runs per frame, in priority order; preview movement and the build-area
		// recheck happen only when no listed button was pressed.
		if (input.GetButtonDown(InputActionID.Attack, _hero.playerIndex))
		{
			FlipBuilding();
		}
		else if (input.GetButtonDown(InputActionID.Build, _hero.playerIndex) || input.GetButtonDown(input.confirmActionID, _hero.playerIndex))
		{
			_hero.BuildItem();
		}
		// Build on button up (NOTE: this will trigger building if you switch to build mode while holding the button) 
		else if (HeroManager.S.isQuickBuildEnabled && input.GetButtonUp(InputActionID.Build, _hero.playerIndex))
		{
			_hero.BuildItem();
		}
		else if (input.GetButtonDown(input.cancelActionID, _hero.playerIndex))
		{
			MusicManager.S.PlayShot(MusicManager.S.sfx_buildCancel);
			// Leaving build mode is done through the hero's state change rather than by calling
			// Hide here.
			_hero.SetState(PlayerStatus.MOVING);
		}
		else
		{
			Vector2 deltaTile = input.GetPlayerAxisOffset(_hero.playerIndex);
			bool movedPreview = TryMoveItemPreview(deltaTile);
			if (movedPreview)
			{
				MusicManager.S.PlayShot(MusicManager.S.sfx_buildHighlight);
			}

			// Re-evaluated every idle frame, after any preview move.
			_hero.CheckBuildArea(false);
		}

		if (activeCam != null)
		{
			activeCam.ManualUpdate();
		}

		if (_buildAreaUI != null)
		{
			// Falls back to the active camera when the hero's focus camera is missing or disabled.
			Camera cam = _hero.focusCamera.camera;
			if (cam == null || !cam.isActiveAndEnabled)
			{
				cam = CameraManager.S.GetActiveCamera().camera;
			}

			// Center of build grid
			float halfGridSize = (_size - 1f) * 0.5f;
			Vector2 offsetToGridCenter = new Vector2(halfGridSize, _size);
			Vector3 buildAreaCenter = transform.position + (Vector3) offsetToGridCenter;

			_buildAreaUI.SetPosition(buildAreaCenter, cam);
		}
	}

	public void SetGridSize(int size)
	{
		if (_size == size)
		{
			// No change, so return
			return;
		}
		_size = size;

		// Create / show extra tiles
		for (int i = _tileSprites.Count, count = _size * _size; i < count; i++)
		{
			GameObject newTile = Instantiate(tilePrefab) as GameObject;
			newTile.transform.SetParent(tilesParent, false);
			_tileSprites.Add(newTile.GetComponent<SpriteRenderer>());
			_isTilePositionValid.Add(TilePositionState.NotSet);
		}

		// Set positions of visible tiles
		int tileI = 0;
		Vector2 tilePosition = Vector2.zero;

		for (int row = 0; row < _size; row++)
		{
			tilePosition.y = row;
			for (int col = 0; col < _size; col++)
			{
				tilePosition.x = col;
			
				SpriteRenderer tileSpriteRenderer = _tileSprites[tileI++];
				tileSpriteRenderer.transform.localPosition = tilePosition;
				tileSpriteRenderer.gameObject.name = "Tile(" + col + "," + row + ")";
				tileSpriteRenderer.gameObject.SetActive(true);
			}
		}

		// Hide extra tiles
		for (int i = tileI; i < _tileSprites.Count; i++)
		{
			_tileSprites[i].gameObject.SetActive(false);
		}
	}

	public void UpdateValidTilePositions(bool isBuildAreaRequired, bool ignoreCantBuildAreas, LayerMask whatIsGround)
	{
		int tileI = 0;
		foreach (SpriteRenderer tileSprite in _tileSprites)
		{
			// Every pooled tile is checked at its world position, including hidden ones.
			TilePositionState tilePositionState = GetTilePositionState(tileSprite.transform.position, isBuildAreaRequired, ignoreCantBuildAreas, whatIsGround);
			_isTilePositionValid[tileI] = tilePositionState;

            // While the item is unaffordable, every tile gets the invalid colour regardless of its
            // state.
            bool canItemBePlaced = tilePositionState == TilePositionState.Valid && _canAffordItem;
            // Renderer.material gives each tile its own material instance, so the tint affects
            // that tile only.
            tileSprite.material.SetColor("_TintColor", canItemBePlaced ? _originalTileColor : invalidTileColor);

			tileI++;
		}
	}
	
	void SetTileSpritesColor(Color color)
	{
		foreach (SpriteRenderer tileSprite in _tileSprites)
		{
			tileSprite.material.SetColor("_TintColor", color);
		}
	}

	/// <summary>
	/// Returns NotSet when nothing blocks the tile but a required BuildArea is missing.
	/// </summary>
	protected TilePositionState GetTilePositionState(Vector2 position, bool isBuildAreaRequired, bool ignoreCantBuildAreas, LayerMask whatIsGround)
	{
		bool canBuild = true;
		bool buildAreaFound = false;
		TilePositionState tilePosState = TilePositionState.NotSet;
		
		// The global setting is saved, forced on so trigger colliders are reported, and restored
		// before returning; no path returns earlier.
		bool queriesHitTriggers = Physics2D.queriesHitTriggers;
		Physics2D.queriesHitTriggers = true;
		
		Vector2 minCorner = position - overlapCheckSize;
		Vector2 maxCorner = position + overlapCheckSize;

		// Collect objects in the tile
		Collider2D[] itemsInTileBuffer;
		int count;
		Singleton<DamageManager>.Instance.GetOverlapAreaResults(minCorner, maxCorner, out itemsInTileBuffer, out count);
		
		for (int i = 0; i < count; i++)
		{
			Collider2D collider = itemsInTileBuffer[i];
			// Finding a BuildArea does not end the loop; the mist check below still runs on that
			// collider.
			if (collider.CompareTag("BuildArea"))
			{
				buildAreaFound = true;
            }
			// Check CantBuildAreas unless ignoring them
			else if (!ignoreCantBuildAreas && collider.CompareTag("CantBuildArea"))
			{
				canBuild = false;
				tilePosState = TilePositionState.CantBuildArea;
                break;
			}

            // If there is mist, don't allow building
            Mist mist = collider.GetComponent<Mist>();
            if (mist != null && mist.disableBuildAbility)
            {
                canBuild = false;
                tilePosState = TilePositionState.Mist;
                break;
            }
        }

		// Check for CantBuildArea GroundMasks if not ignoring them
		// (to support objects with their own CantBuildArea setup, like walls and interactive platforms)
		if (canBuild && !ignoreCantBuildAreas)
		{
			RaycastHit2D[] raycastHits = Singleton<DamageManager>.Instance.raycastHits;
			// Only the first hit is inspected: the tile is blocked when the first collider found
			// below it on cantBuildAreaMask is tagged CantBuildArea.
			int hitCount = Physics2D.RaycastNonAlloc(position, Vector2.down, raycastHits, float.PositiveInfinity, cantBuildAreaMask);
			if (hitCount > 0 && raycastHits[0].collider.CompareTag("CantBuildArea"))
			{
				canBuild = false;
				tilePosState = TilePositionState.CantBuildArea;
			}
		}

		Physics2D.queriesHitTriggers = queriesHitTriggers;

		// Validate BuildArea tile positions
		if (canBuild && (!isBuildAreaRequired || buildAreaFound))
		{
			tilePosState = TilePositionState.Valid;
		}

		return tilePosState;
	}

	public TilePositionState GetTilePositionState()
	{
		// Example with size 3: preview at (2, 1) maps to 1 * 3 + 2 = 5. The stored state is only
		// as fresh as the last UpdateValidTilePositions call.
		int tileI = (int) _itemPreviewPosition.y * _size + (int) _itemPreviewPosition.x;
		return _isTilePositionValid[tileI];
	}

	public bool IsItemInValidPosition()
	{
		return GetTilePositionState() == TilePositionState.Valid;
	}

	/// <summary>
	/// Every cost is checked without an early exit; an empty list leaves the result true.
	/// </summary>
	public bool UpdateCanAffordItem(List<ItemCost> costs)
	{
		_canAffordItem = true;
		DataManager dataManager = DataManager.Instance;

		for (int i = 0, count = costs.Count; i < count; i++)
		{
			ItemCost cost = costs[i];
			bool checkResult = cost.itemCostAmount <= dataManager.GetResourceAmount(cost.itemCostType);
			if (!checkResult)
			{
				_canAffordItem = false;
			}
		}

		return _canAffordItem;
	}

	/// <summary>
	/// isBuildable only chooses the preview colour. Tiles are forced invalid when unaffordable but
	/// otherwise keep their current tint until UpdateValidTilePositions runs, and only the first
	/// cost's resource type reaches the UI.
	/// </summary>
	public void SetItem(PlaceItemSkill item, List<ItemCost> costs, bool isFusion, bool isBuildable)
	{
		itemPreview.sprite = item.sprite;
		itemPreview.color = isBuildable ? itemPreviewColor : invalidItemColor;

		UpdateCanAffordItem(costs);

		bool showItemCostAlert = !_canAffordItem;
		if (showItemCostAlert)
		{
			SetTileSpritesColor(invalidTileColor);
		}

		ResourceTypes resourceType = costs.Count > 0 ? costs[0].itemCostType : ResourceTypes.NONE;
		_buildAreaUI.SetItem(item, resourceType, isFusion, showItemCostAlert);
		
		if (blackBG != null)
		{
			// Puts the tiles and preview just above the dark background in its sorting layer.
			UpdateSortingOrder(blackBG.sortingLayerID, blackBG.sortingOrder);
		}
	}

	void UpdateSortingOrder(int sortingLayerID, int sortingOrderStart)
	{
		int sortingOrder = sortingOrderStart;

		// Tiles
		foreach (SpriteRenderer tile in _tileSprites)
		{
			tile.sortingLayerID = sortingLayerID;
			// Example: starting at 10 with 9 tiles gives orders 11 to 19 and the preview 20;
			// hidden tiles are numbered too.
			tile.sortingOrder = ++sortingOrder;
		}

		// Item Preview
		itemPreview.sortingLayerID = sortingLayerID;
		itemPreview.sortingOrder = ++sortingOrder;
	}

	/// <summary>
	/// Unlike TryMoveItemPreview, the position is not clamped to the grid.
	/// </summary>
	public void SetItemPreviewPosition(Vector2 position)
	{
		_itemPreviewPosition = position;
		itemPreview.transform.localPosition = position;
	}
	
	public Vector3 GetItemPosition()
	{
		return itemPreview.transform.position;
	}

	public bool TryMoveItemPreview(Vector2 offset)
	{
		// Clamped to the grid; with size 3, (2, 0) plus (1, 0) clamps back to (2, 0), returns
		// false, and Update plays no sound.
		Vector2 newItemPos = _itemPreviewPosition + offset;
		newItemPos.x = Mathf.Clamp(newItemPos.x, 0, _size - 1);
		newItemPos.y = Mathf.Clamp(newItemPos.y, 0, _size - 1);

		bool itemMoved = false;
		if (_itemPreviewPosition != newItemPos)
		{
			_itemPreviewPosition = newItemPos;
			itemPreview.transform.localPosition = _itemPreviewPosition;
			itemMoved = true;
		}
		
		return itemMoved;
	}
	
	public void FlipBuilding()
	{
		_itemDirection = DirectionUtil.Flip(_itemDirection);
		itemPreview.flipX = itemDirection == Directions.LEFT;
	}

	public IEnumerator DoFusionSequence(GameObject newItem, GameObject oldItem, float duration)
	{
		// The new item stays hidden until it is placed at the end.
		newItem.SetActive(false);
		
		Buildable oldBuildable = oldItem.GetComponent<Buildable>();
		if (oldBuildable != null)
		{
			// If attached to composite parent, call OnFusionStart() from there instead
			if (oldBuildable.compositeParent != null)
			{
				oldBuildable = oldBuildable.compositeParent;
				oldItem = oldBuildable.gameObject;
			}

			oldBuildable.OnFusionStart();
		}

		// Set old item to invincible so it doesn't get destroyed randomly
		DestructibleBuilding oldDestructible = oldItem.GetComponent<DestructibleBuilding>();
		if (oldDestructible != null)
		{
			oldDestructible.SetIsInvincible(true);
		}
		
		GameObject fusionProgressGO = PoolManager.S.GetObject(fusionProgressBarPrefab, oldItem.transform.position + (Vector3) fusionProgressBarOffset);
		Transform oldParent = oldItem.transform.parent;
		// Parented under the old item's parent so it stays with that item.
		fusionProgressGO.transform.SetParent(oldParent, true);

		ProgressBar fusionProgress = fusionProgressGO.GetComponent<ProgressBar>();
		fusionProgress.SetProgress(0f);
		fusionProgress.Show(fusionProgressFadeDuration);

		// Get the sprites we need to adjust material on
		SpriteRenderer[] renderers = oldItem.GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer renderer in renderers)
		{
			// Each renderer gets its own material instance with the whiteout shader.
			renderer.material.shader = whiteoutShader;
		}

		float timeElapsed = 0f;
		float progress = 0f;
		// Yields before the first update, so at least one frame passes. Example: duration 2 and
		// reduceFusionTime 0.5 reaches progress 1 after 1.5 seconds; whiteout reaches 1 halfway
		// and 2 at the end.
		while (progress < 1f)
		{
			yield return null;
			
			timeElapsed += Time.deltaTime;
			float reduceFusionTime = oldBuildable != null ? oldBuildable.reduceFusionTime : 0;
			progress = (timeElapsed + reduceFusionTime) / duration;
			
			// Update progress bar
			fusionProgress.SetProgress(progress);

			// Update whiteout shader material
			float whiteout = progress * 2;
			foreach (SpriteRenderer sprite in renderers)
			{
				// Child renderers can be destroyed during the sequence; Unity's null check skips
				// them.
				if (sprite == null)
				{
					continue;
				}
				
				sprite.material.SetFloat("_WhiteoutAmount", whiteout);
			}

			// The target building can destroy itself if not touching a valid surface
			if (oldItem == null)
			{
				break;
			}
		}

		if (oldItem != null)
		{
			// Show the fusion effect
			PoolManager poolManager = PoolManager.S;
			GameObject fusionEffect = poolManager.TryPlayPooledEffect(fusionEffectPrefab, oldItem.transform.position, -1f);
			oldParent = oldItem.transform.parent;
			fusionEffect.transform.SetParent(oldParent, true);

			// Set the fusion progress bar to full
			fusionProgress.SetProgress(1f);

			// Wait a while until for the explosion to start
			float effectDuration = poolManager.TryGetEffectDuration(fusionEffect, 1f);
			// Waits one fifth of the effect's duration; with the default of 1 that is 0.2 seconds.
			float waitDuration = effectDuration * 0.2f;
			yield return new WaitForSeconds(waitDuration);
		}

		// Check for null in case the old item has already been destroyed
		if (oldItem != null)
		{
			if (oldBuildable != null)
			{
				// A Buildable places the new item itself; otherwise it is moved, reparented and
				// activated here.
				oldBuildable.OnFusionEnd(newItem);
			}
			else
			{
				newItem.transform.position = oldItem.transform.position;
				oldParent = oldItem.transform.parent;
				newItem.transform.SetParent(oldParent, true);
				newItem.SetActive(true);
			}

			// Destroy the original item
			DestructWaitingList.S.UnRegisterObject(oldItem);
			yield return Destructible.DoDestroy(oldItem.transform);

			MusicManager.S.PlayShot(MusicManager.S.sfx_craft);
		}
		else
		{
			// Remove the new item from DWL so items don't persist between levels
			DestructWaitingList.S.UnRegisterObject(newItem);
			
			// With no old item left, the new item is never activated and is destroyed instead.
			Destroy(newItem);
		}

		// Reached on every path; the bar fades out and returns to the pool after the same fade
		// time.
		if (fusionProgress != null)
		{
			fusionProgress.Hide(fusionProgressFadeDuration);
			PoolManager.S.ReturnToPoolAfterDelay(fusionProgressBarPrefab, fusionProgressGO, fusionProgressFadeDuration);
		}
	}

	/// <summary>
	/// Only acts when an EnemyLevel is present. The first match wins, in order: cost,
	/// CantBuildArea, item limit; an itemLimit of 0 or less means no limit, and with no match the
	/// text is hidden.
	/// </summary>
	public void UpdateBuildAreaSubtitle(TilePositionState tilePosState, PlaceItemSkill actualItem, List<ItemCost> costs)
	{
		EnemyLevel enemyLevel = EnemyLevelManager.S != null ? EnemyLevelManager.S.enemyLevel : null;
		if (enemyLevel == null)
		{
			return;
		}

		// Check stuff to show help text in the tutorial level
		string subtitle = null;
		if (!CheckBuildItemCost(costs, showAlert: false))
		{
			subtitle = DialogController.S.GetLocalizedText(notEnoughResourcesTextID);
		}
		else if (tilePosState == TilePositionState.CantBuildArea)
		{
			subtitle = DialogController.S.GetLocalizedText(debrisTextID);
		}
		else if (actualItem.itemLimit > 0 && _hero.GetPlacedItemCount(actualItem.id) >= actualItem.itemLimit)
		{
			subtitle = DialogController.S.GetLocalizedText(reachedLimitTextID);
		}

		SubtitleUI subtitleUI = MenuManager.S.GetSubtitleUI();
		if (subtitle != null)
		{
			subtitleUI.ShowTutorialText(subtitle);
		}
		else
		{
			subtitleUI.HideTutorialText();
		}
	}

	/// <summary>
	/// Unlike UpdateCanAffordItem, this leaves _canAffordItem untouched; with showAlert, one alert
	/// is shown for each cost that cannot be paid.
	/// </summary>
	public bool CheckBuildItemCost(List<ItemCost> costs, bool showAlert)
	{
		DataManager dataManager = DataManager.Instance;

		bool canBuild = true;
		foreach (ItemCost cost in costs)
		{
			if (cost.itemCostAmount > dataManager.GetResourceAmount(cost.itemCostType))
			{
				if (showAlert)
				{
					GUIDisplayManager.S.ShowNoResourceAlert(cost.itemCostType);
				}

				canBuild = false;
			}
		}

		return canBuild;
	}
}
