/*
 * Runs the credits minigame. Backer names are queued one starting letter at a time, spawned in
 * rows at the name anchors and scrolled up until they leave the room. Hits on names drop items,
 * and collected chips become score. Play is the main coroutine: InstantiateNames refills the queue
 * through AddNamesToQueue and spawns a row, and each CreditTarget calls back into OnHitTarget and
 * OnTargetFadeOut. Enemies reaching the base and fainted heroes each cost a share of the score.
 * The final results menu leads back to the caravan scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class CreditsMinigame : MonoBehaviour
{
	public GameObject   namePrefab;
	public List<Transform>  nameAnchors;
	public List<PointColorThreshold>    pointColorThresholds;

	public Canvas       canvas;
	public Text         scoreText;
	public MinigameResultsUI resultsUI;

	public TowerDefenseBase     tdBase;
	public CollisionRelay   tdBaseCollisionRelay;
	private CreditsData     _data;
	/// <summary>
	/// Names still moved by Play, in spawn order: index 0 is the oldest and the last entry belongs
	/// to the newest row.
	/// </summary>
	private List<CreditTarget>              _activeNames;
	/// <summary>
	/// Names waiting to spawn, sorted by name and refilled one starting letter at a time.
	/// </summary>
	private List<BackerCredit>              _backerCreditQueue;
	/// <summary>
	/// Next letter to load into the queue; loading stops when it reaches _lastChar.
	/// </summary>
	private char            _currChar;
	private char            _lastChar;

	private int             _currPoints;

	public Vector2  nameVelocity            = Vector2.up;
	public float    nameSpacing             = 1.0f;
	public float    nameHitFadeTime         = 0.5f;
	public float    nameFadeInOutTime       = 1.0f;
	/// <summary>
	/// Backer tiers whose amount is below this are left out of the credits.
	/// </summary>
	public int      tierPointThreshold      = 40;

	public Vector2  bounceForceMin          = new Vector2(-5, 10);
	public Vector2  bounceForceMax          = new Vector2(5, 15);

	/// <summary>
	/// Fraction of the current score removed each time the base is hit or the heroes faint.
	/// </summary>
	[Range(0, 1.0f)]
	public float    baseHitScorePenalty     = 0.5f;

	public KeyCode      debugSkipKey        = KeyCode.Alpha5;

	//----------------------------------------------------------------------------------------------------------------------
    private void Start()
    {
		_data               = CreditsData.GetReference();
		_backerCreditQueue  = new List<BackerCredit>();
		_activeNames        = new List<CreditTarget>();
		// One past 'z', so each of the letters 'a' through 'z' is loaded exactly once.
		_lastChar           = 'z';
		_lastChar++;

		// Copies made from a disabled prefab start inactive until InstantiateNames places and
		// activates them.
		namePrefab.SetActive(false);
		canvas.enabled = false;

		foreach (PointColorThreshold pointColorThreshold in pointColorThresholds)
		{
			// Each tier's total drop weight is computed once here and reused by ChooseRandomDrop
			// on every hit.
			pointColorThreshold._totalDropWeight = DropItems.InitDropWeights(pointColorThreshold.drops);
		}

		tdBaseCollisionRelay.triggerEnterEvent += OnTriggerEnterTDBase;
		HeroManager.S.HeroesFaintedEvent       += OnHeroesFainted;

		Singleton<ResourceManager>.Instance.isResourceMagnetItemDamageEnabled = false;
		StartCoroutine(Play());
	}

	//----------------------------------------------------------------------------------------------------------------------
    void OnDestroy()
    {
        if (GameManager.isShuttingDown)
        {
            return;
        }
		HeroManager.S.HeroesFaintedEvent -= OnHeroesFainted;
		// Removes the resource hook that Play installs.
		GameManager.S.SetAddResourceAmountOverride(null);
	}

	//----------------------------------------------------------------------------------------------------------------------
	private IEnumerator Play()
	{
		_currChar   = 'a';
		_currPoints = 0;
		scoreText.text = "0";

		GameManager gameManager = GameManager.S;
		// Waits for the level load to finish before installing the resource hook and starting to
		// scroll.
		while (gameManager.IsLoadingLevel())
		{
			yield return null;
		}

		// From here on, collected resources go through OnResourceCollected, which turns chips into
		// score.
		gameManager.SetAddResourceAmountOverride(        OnResourceCollected);

		float   startTime   = Time.time;
		canvas.enabled      = true;
		Room        room        = RoomManager.S.currentRoom;
		int         numAnchors  = nameAnchors.Count;
		// The absolute value keeps the row gap positive even when nameSpacing is negative.
		float       targetDistance      = Mathf.Abs(nameSpacing);

		float       yOffset     = 0.0f;
		float        roomMaxY    = room.cameraBounds.bounds.max.y;

		// Each outer pass spawns a row and scrolls until that row is one spacing from the anchor.
		// InstantiateNames is checked first, so a row spawns whenever names remain. Once the queue
		// is empty, the loop continues until every active name has gone.
		while (InstantiateNames(yOffset) || _activeNames.Count > 0)
		{
			float           distFromAnchor  = 0.0f;
			// Moves all active names each frame until the newest row is targetDistance from anchor
			// 0 in y. When no new row spawns, the newest is already past that distance, so each
			// pass lasts one frame.
			while (distFromAnchor < targetDistance && _activeNames.Count > 0)
			{
				Vector2     delta           = Time.deltaTime * nameVelocity;

				foreach (CreditTarget creditTarget in _activeNames)
				{
					creditTarget.transform.Translate(delta);
				}

				int             lastIndex           = _activeNames.Count - 1;
				CreditTarget    newestTarget        = _activeNames[lastIndex];
				distFromAnchor                      = Mathf.Abs(newestTarget.transform.position.y - nameAnchors[0].position.y);

				CreditTarget    oldestTarget        = _activeNames[0];

				// At most one name leaves per frame. When the bottom of the oldest name's collider
				// is above the room's camera bounds, it fades out on its own and leaves the list.
				if (oldestTarget != null)
				{
					if (oldestTarget.boxCollider.bounds.min.y > roomMaxY)
					{
						oldestTarget.FadeOutAndReturnToPool();
						_activeNames.RemoveAt(0);
					}
				}

				yield return null;
			}

			// Carries the overshoot into the next row's spawn height so rows stay one spacing
			// apart. Example: spacing 1.0 and a final distance of 1.03 give yOffset 0.03. The new
			// row starts 0.03 above its anchor and the previous row sits at 1.03, so they are
			// exactly 1.0 apart.
			yOffset     = distFromAnchor - targetDistance;
		}

		// Gives the last names time to finish fading before the results show.
		yield return new WaitForSeconds(nameFadeInOutTime);

        GUIDebugMenuManager.LogColor("green", "Minigame done. " + _currPoints + " points. " + (Time.time - startTime) + "s elapsed.");
		canvas.enabled  = false;

		// Closing the results calls OnCloseResultsUI, which loads the caravan scene.
		resultsUI.Init(_currPoints, OnCloseResultsUI);
		MenuManager.S.OpenMenu(resultsUI.gameObject);
	}

	//----------------------------------------------------------------------------------------------------------------------
	private void OnCloseResultsUI()
	{
		MenuManager.S.CloseMenu(resultsUI.gameObject);

		GameManager         gm              = GameManager.S;
		gm.SetAddResourceAmountOverride(null);

		string              caravanSceneName    = DataManager.Instance.areaLevelData.caravanSceneName;
		gm.LoadLevel(caravanSceneName);
	}

	//----------------------------------------------------------------------------------------------------------------------
	private bool InstantiateNames(float yOffset)
	{
		PoolManager     pm      = PoolManager.S;

		int             numAnchors      = nameAnchors.Count;
		// Loads letters until the queue holds at least one full row or the letters run out. A
		// letter may add no names, so one call can load several letters.
		while (_backerCreditQueue.Count < numAnchors)
		{
			if (_currChar == _lastChar)
				break;

			AddNamesToQueue(_currChar);
			_currChar   = (char)(_currChar + 1);
		}

		// False once the letters are used up and the queue is empty; Play then only scrolls what
		// is left.
		if (_backerCreditQueue.Count == 0)
		{
			return  false;
		}

		int             queueCount  = _backerCreditQueue.Count;
		int             numToSpawn  = Mathf.Min(queueCount, numAnchors);

		for (int i = 0; i < numToSpawn; i++)
		{
			Transform   t       = nameAnchors[i];
			// Each name spawns at its anchor raised by yOffset and is parented to the anchor,
			// keeping its world position.
			GameObject  go      = pm.GetObject(namePrefab, t.position + (Vector3.up * yOffset));
			go.transform.SetParent(t, true);
			go.SetActive(true);

			CreditTarget       nameRain    = go.GetComponent<CreditTarget>();
			BackerCredit       backerCredit = _backerCreditQueue[i];

			PointColorThreshold pointColorThreshold = GetPointColorThreshold(backerCredit.backerPoints);
			nameRain.Init(this, backerCredit.backerName, pointColorThreshold);

			_activeNames.Add(nameRain);
		}

		// The spawned names are the first numToSpawn queue entries, so they are removed together
		// after the loop.
		_backerCreditQueue.RemoveRange(0, numToSpawn);
		return  true;
	}

	//----------------------------------------------------------------------------------------------------------------------
	private PointColorThreshold GetPointColorThreshold(int points)
	{
		// Walks the thresholds in list order and keeps the last one the points reach, stopping at
		// the first miss, so the list must be in ascending order. Points below the first entry
		// still get the first entry. Example: thresholds 0, 50 and 100 with 75 points give the 50
		// entry.
		PointColorThreshold    pct     = pointColorThresholds[0];

		foreach (PointColorThreshold p in pointColorThresholds)
		{
			if (points >= p.pointThreshold)
			{
				pct = p;
			}
			else
			{
				break;
			}
		}

		return pct;
	}

	//----------------------------------------------------------------------------------------------------------------------
	[Serializable]
	public class PointColorThreshold
	{
		public int      pointThreshold;
		public Color    color;
		public List<DropInfo>   drops;

		/// <summary>
		/// Not serialized; Start fills it from drops.
		/// </summary>
		[NonSerialized]
		public float    _totalDropWeight;
	}

	//----------------------------------------------------------------------------------------------------------------------
	[Serializable]
	struct BackerCredit
	{
		public string   backerName;
		public int      backerPoints;
	}
	
	//----------------------------------------------------------------------------------------------------------------------
	private void AddNamesToQueue(char startsWithChar)
	{
		// For each tier at or above tierPointThreshold, adds the names that start with the letter,
		// ignoring case, with the tier's amount as their points. Only the first unbroken run of
		// matching names in a tier's list is taken, so each list must be grouped by first letter.
		int         totalBackerNameCount    = 0;
		int         numMatched              = 0;
		string      startString             = startsWithChar.ToString();

		int         numTiers                = _data.backers.Count;

		for (int i = 0; i < numTiers; i++)
		{
			CreditsData.BackerData  backerData      = _data.backers[i];
			List<string>            backerNameList  = backerData.backerNames;
			int                     numBackerNames  = backerNameList.Count;

			// Counts every name for the log, including names in tiers below the threshold.
			totalBackerNameCount += numBackerNames;

			if (backerData.amount < tierPointThreshold)
			{
				continue;
			}

			numMatched          += numBackerNames;
			// One struct is reused for the whole tier; List.Add stores a copy, so setting
			// backerName later does not change earlier entries.
			BackerCredit           backerCredit    = new BackerCredit();
			backerCredit.backerPoints   = backerData.amount;

			int                     j               = 0;

			// This loop skips to the first matching name; the next loop continues from that index
			// and stops at the first name that does not match.
			for (/* outside loop */; j < numBackerNames; j++)
			{
				string  name    = backerNameList[j];

				if (name.StartsWith(startString, true, CultureInfo.CurrentCulture))
				{
					break;
				}
			}

			for (/* outside loop */; j < numBackerNames; j++)
			{
				string  name    = backerNameList[j];

				if (!name.StartsWith(startString, true, CultureInfo.CurrentCulture))
				{
					break;
				}

				backerCredit.backerName     = name;
				_backerCreditQueue.Add(backerCredit);
			}
		}

		Debug.Log(Time.time + " AddNamesToQueue, startsWith " + startString + ", " + _backerCreditQueue.Count +
						" names, " + totalBackerNameCount + " available, " + numMatched + " above threshold");

		// Sorts the whole queue by string comparison, including entries left over from earlier
		// letters.
		_backerCreditQueue.Sort(CompareBackerNames);
	}

	//----------------------------------------------------------------------------------------------------------------------
	private int CompareBackerNames(BackerCredit a, BackerCredit b)
	{
		return a.backerName.CompareTo(b.backerName);
	}

	//----------------------------------------------------------------------------------------------------------------------
	public void AddPoints(int points)
	{
		_currPoints += points;
        scoreText.text = _currPoints.ToString();
	}

	//----------------------------------------------------------------------------------------------------------------------
	public bool OnResourceCollected(ResourceTypes resourceType, int resourceCount)
	{
		// Only chips become points and return true; every other resource type returns false.
		if (resourceType == ResourceTypes.Chip)
		{
			AddPoints(resourceCount);
			return true;
		}
		return false;
	}

	//----------------------------------------------------------------------------------------------------------------------
	public void OnHitTarget(CreditTarget creditTarget, PointColorThreshold pct)
	{
		Vector3		spawnPosition		= creditTarget.transform.position;

		// The drop is chosen from the target's colour tier; a null pick spawns nothing.
		DropInfo        di  = DropItems.ChooseRandomDrop(pct.drops, pct._totalDropWeight);
		if (di == null)
		{
			Debug.LogWarning(name + " null drop");
			return;
		}

		for (int i = 0; i < di.count; i++)
		{
			GameObject  go  = PoolManager.S.GetObject(di.dropPrefab, spawnPosition);

			// Each spawned drop gets a random launch velocity inside the min/max box.
			Vector2     bounceForce     = new Vector2(Random.Range(bounceForceMin.x, bounceForceMax.x), Random.Range(bounceForceMin.y, bounceForceMax.y));
			go.GetComponent<Rigidbody2D>().velocity   = bounceForce;

			Resource    resource    = go.GetComponent<Resource>();
			if (resource != null)
			{
				resource.SetPoolPrefab(di.dropPrefab);
			}

			Enemy		enemy		= go.GetComponent<Enemy>();
			if (enemy != null)
			{
				// Enemies are turned toward the base along x. Example: a base at x 10 and a spawn
				// at x 4 give distX 6 and direction value 1. A spawn at or to the right of the
				// base gives -1.
				float	distX		= (tdBase.transform.position.x - spawnPosition.x);
				int		dirInt		= distX > 0.0f ? 1 : -1;
				Directions dir		= (Directions)dirInt;

				enemy.SetDirection(dir);
			}
		}
	}

	//----------------------------------------------------------------------------------------------------------------------
	public void OnTargetFadeOut(CreditTarget creditTarget)
	{
		// A name that Play already removed for scrolling out is not in the list, so IndexOf gives
		// -1 and only the pool return happens.
		int     index   = _activeNames.IndexOf(creditTarget);
		if (index > -1)
		{
			_activeNames.RemoveAt(index);
		}

		PoolManager.S.PutObject(namePrefab, creditTarget.gameObject);
	}

	//----------------------------------------------------------------------------------------------------------------------
	// Base penalty for enemy leakage.
	private void OnTriggerEnterTDBase(Collider2D collider)
	{
		// check enemy object
		DestructibleEnemy   enemy = Destructible.TryGetDestructible(collider.gameObject) as DestructibleEnemy;
		if (enemy != null)
		{
			tdBase.DoExplosion(enemy);
			ApplyBaseHitPenalty();
		}
	}

	//----------------------------------------------------------------------------------------------------------------------
	private void ApplyBaseHitPenalty()
	{
		DamageManager   dm          = Singleton<DamageManager>.Instance;

		// Removes a rounded share of the score and never goes below zero. Example: 30 points with
		// a penalty of 0.5 removes 15, leaving 15, and the damage text shows 15.
		int		damage      = Mathf.RoundToInt(baseHitScorePenalty * (_currPoints));
		dm.ShowDamageText(tdBase.transform, damage, dm.smallHitTextSize, dm.tdBaseDamageColor);
		_currPoints = Mathf.Max(_currPoints - damage, 0);
		scoreText.text = _currPoints.ToString();
	}

	//----------------------------------------------------------------------------------------------------------------------
	private void OnHeroesFainted(Hero sourceHero)
	{
		// The penalty applies at once; the heroes are revived at the current save point half a
		// second later.
		ApplyBaseHitPenalty();
		Invoke("ReviveHeroes", 0.5f);
	}

	//----------------------------------------------------------------------------------------------------------------------
	private void ReviveHeroes()
	{
		Vector3     savePoint   = LevelManager.S.level.GetCurrentSavePoint().position;
		HeroManager.S.ReviveHeroesAt(savePoint);
	}
}
