/*
 * Base for objects a hero activates with the trigger button while inside their trigger collider.
 * HeroTriggerIn and HeroTriggerExit maintain inTriggerHero and currentHero, and show a pooled
 * input hint at spriteAnchor. On a press, Update or TryDoTrigger calls DoTrigger, which sets
 * isBeenTriggered, sends other heroes out and disables the collider. It stays that way until
 * ResetTrigger re-arms it. Subclasses override DoTrigger, EndControl and ReControl for their
 * behaviour. The hint is hidden during cutscenes and restored one frame after they end.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggeredObject : MonoBehaviour
{
	public bool holdDownTrigger;

	public Collider2D triggerCollider;

	public Transform spriteAnchor;

	public Directions lockDirection;

	public HeroTypes lockHeroType = HeroTypes.NONE;

	/// <summary>
	/// Heroes inside the trigger, each listed once; each has RefreshInstructSpriteVisibility
	/// subscribed to its PlayerChangedEvent while listed.
	/// </summary>
	protected List<Hero> inTriggerHero = new List<Hero>();

	/// <summary>
	/// The hero whose press triggers the object and who keeps control afterwards; null when none is
	/// assigned.
	/// </summary>
	protected Hero currentHero;

	/// <summary>
	/// Set by DoTrigger and cleared by ResetTrigger; while set, Update ignores presses and
	/// TryDoTrigger returns early.
	/// </summary>
	protected bool isBeenTriggered;

	public bool isTriggered
	{
		get
		{
			return isBeenTriggered;
		}
	}

	[FMODUnity.EventRef]
	public string sfx_interactSound = "event:/prop/button_press";

	/// <summary>
	/// The pooled hint, or null while hidden; SetInstructSpriteVisible tests this to avoid fetching
	/// twice or returning twice.
	/// </summary>
	protected GameObject _instructSprite;

	protected virtual void Start()
	{
		if (spriteAnchor == null)
		{
			Debug.LogWarning(this + " spriteAnchor not set");
			// Falls back to this transform so the hint still has an anchor.
			spriteAnchor = base.transform;
		}
		if (triggerCollider == null)
		{
			Collider2D component = GetComponent<Collider2D>();
			// Only a trigger collider is adopted. With none, DoTrigger and ResetTrigger leave
			// collider state alone and TryDoTrigger skips its touching check.
			if (component != null && component.isTrigger)
			{
				triggerCollider = component;
			}
		}
		GameManager.S.CutsceneStartedEvent += OnCutsceneStarted;
		GameManager.S.CutsceneEndedEvent += OnCutsceneEnded;
	}

	/// <summary>
	/// If the current hero is controlling this object, HeroTriggerExit returns without releasing
	/// it.
	/// </summary>
	private void OnDisable()
	{
		if (currentHero != null)
		{
			HeroTriggerExit(currentHero);
		}
	}

	protected void OnDestroy()
	{
		if (GameManager.isShuttingDown)
		{
			return;
		}
		GameManager.S.CutsceneStartedEvent -= OnCutsceneStarted;
		GameManager.S.CutsceneEndedEvent -= OnCutsceneEnded;
		if (isBeenTriggered && currentHero != null)
		{
			GUIDebugMenuManager.LogColor("red", name + " destroyed while under character control " + currentHero);
			EndControl();
			HeroTriggerExit(currentHero);
		}
	}

	private void OnCutsceneStarted()
	{
		SetInstructSpriteVisible(false);
	}

	private void OnCutsceneEnded()
	{
		// Deferred one frame, and HandleCutsceneEnded re-checks status and loading, so no hint
		// appears when the cutscene ends into a load or a non-game state.
		GameManager.S.DelayOneFrame(HandleCutsceneEnded);
	}

	private void HandleCutsceneEnded()
	{
		if (GameManager.S.currentGameStatus != GameStatuses.IN_GAME || GameManager.S.IsLoadingLevel())
		{
			return;
		}
		int count = inTriggerHero.Count;
		if (count > 0 && !isBeenTriggered)
		{
			// The hint returns for the first player-controlled hero in list order; heroes not
			// controlled by a player never bring it back.
			for (int i = 0; i < count; i++)
			{
				Hero hero = inTriggerHero[i];
				if (hero.IsControlledByPlayer())
				{
					SetInstructSpriteVisible(true, hero.playerIndex);
					break;
				}
			}
		}
	}

	public virtual void DoTrigger()
	{
		// An empty sound name plays nothing.
		if (!string.IsNullOrEmpty(sfx_interactSound))
		{
			MusicManager.S.PlayShot(sfx_interactSound);
		}
		isBeenTriggered = true;
		SetInstructSpriteVisible(false);
		// Every other hero is sent out and unsubscribed. The list is then cleared, so afterwards
		// only currentHero refers to a hero.
		foreach (Hero item in inTriggerHero)
		{
			if (item != currentHero)
			{
				item.ExitTriggerObject();
				item.PlayerChangedEvent -= RefreshInstructSpriteVisibility;
			}
		}
		inTriggerHero.Clear();
		if (triggerCollider != null)
		{
			// With the collider off, no new hero is reported until ResetTrigger turns it back on.
			triggerCollider.enabled = false;
		}
	}

	public virtual void HeroTriggerIn(Hero targetHero)
	{
		// A hint is shown only if none is showing, the object is armed and the game is in play,
		// using the entering hero's player index.
		if (_instructSprite == null && !isBeenTriggered && GameManager.S.currentGameStatus == GameStatuses.IN_GAME)
		{
			SetInstructSpriteVisible(true, targetHero.playerIndex);
		}
		// The first hero in range is the one whose trigger press Update listens for.
		if (currentHero == null)
		{
			currentHero = targetHero;
		}
		// The Contains guard keeps one entry and one subscription per hero when the same hero is
		// reported twice.
		if (!inTriggerHero.Contains(targetHero))
		{
			inTriggerHero.Add(targetHero);
			targetHero.PlayerChangedEvent += RefreshInstructSpriteVisibility;
		}
	}

	protected void RefreshInstructSpriteVisibility()
	{
		bool flag = false;
		foreach (Hero item in inTriggerHero)
		{
			// A hero counts only if a player controls it and its trigger collider still touches
			// this one.
			if (item.IsControlledByPlayer() && item.heroTrigger.collider.IsTouching(triggerCollider))
			{
				flag = true;
				break;
			}
		}
		SetInstructSpriteVisible(flag);
	}

	/// <summary>
	/// playerID picks which player's binding the hint shows; RefreshInstructSpriteVisibility passes
	/// none, so a hint it shows uses player 0.
	/// </summary>
	protected virtual void SetInstructSpriteVisible(bool isVisible, int playerID = 0)
	{
		PoolManager s = PoolManager.S;
		if (isVisible && _instructSprite == null)
		{
			_instructSprite = s.GetObject(s.inputHintPrefab, Vector3.zero);
			_instructSprite.transform.localScale = Vector3.one;
			_instructSprite.transform.SetParent(spriteAnchor, true);
			_instructSprite.transform.position = spriteAnchor.position;
			_instructSprite.GetComponent<ButtonGUIControl>().SetInputAction(InputManager.S.triggerAction, playerID);
		}
		else if (!isVisible && _instructSprite != null)
		{
			// Returned to the pool, and the reference cleared so the next show fetches again.
			s.PutObject(s.inputHintPrefab, _instructSprite);
			_instructSprite = null;
		}
	}

	public virtual void HeroTriggerExit(Hero targetHero)
	{
		if (!(targetHero == null))
		{
			// A hero still controlling this object stays registered when it leaves the collider,
			// so control is not cut off.
			if (currentHero == targetHero && currentHero.GetTriggerObject() == this && currentHero.heroStatus == PlayerStatus.ITEM_CONTROL)
			{
				return;
			}
			targetHero.ExitTriggerObject();
			targetHero.PlayerChangedEvent -= RefreshInstructSpriteVisibility;
			inTriggerHero.Remove(targetHero);
			if (currentHero == targetHero)
			{
				currentHero = null;
			}
			// Re-evaluated after removal, so the hint hides once no player-controlled hero remains
			// touching.
			RefreshInstructSpriteVisibility();
		}
	}

	/// <summary>
	/// By default a Kobo trigger is just DoTrigger, dispatched to any override.
	/// </summary>
	public virtual void KoboTriggered()
	{
		DoTrigger();
	}

	public virtual void EndControl()
	{
		if (currentHero != null)
		{
			currentHero.StopControl();
			currentHero = null;
		}
	}

	public virtual void ReControl()
	{
	}

	/// <summary>
	/// Only clears the flag and re-enables the collider; the hero list DoTrigger cleared is rebuilt
	/// only through HeroTriggerIn.
	/// </summary>
	protected void ResetTrigger()
	{
		isBeenTriggered = false;
		if (triggerCollider != null)
		{
			triggerCollider.enabled = true;
		}
	}

	public void TryDoTrigger(Hero hero)
	{
		if (isBeenTriggered)
		{
			return;
		}
		// A hero whose collider no longer touches the trigger is removed instead of triggering it,
		// and Debug.Break pauses the editor.
		if (triggerCollider != null && !triggerCollider.IsTouching(hero.heroTrigger.collider))
		{
			GUIDebugMenuManager.LogColor("yellow", hero.name + " attempted to trigger " + base.name + ", but is no longer touching it (curr state " + hero.heroStatus + ", playerIndex " + hero.playerIndex + "). Please copy this message and send to Dana.");
			HeroTriggerExit(hero);
			Debug.Break();
		}
		else
		{
			// The caller becomes currentHero before DoTrigger, so overrides act on this hero
			// rather than the first one that entered.
			currentHero = hero;
			DoTrigger();
		}
	}

	public Hero GetCurrentHero()
	{
		return currentHero;
	}

	public bool IsControlledByHero()
	{
		return isBeenTriggered;
	}

	protected virtual void Update()
	{
		// Only currentHero's press counts, and only while armed, player-controlled and in game.
		if (!isBeenTriggered && currentHero != null && currentHero.IsControlledByPlayer() && GameManager.S.currentGameStatus == GameStatuses.IN_GAME)
		{
			InputManager s = InputManager.S;
			if (s.GetButtonDown(s.triggerAction, currentHero.playerIndex))
			{
				DoTrigger();
			}
		}
	}
}
