/*
 * Controls a nest tied to a vertical spider web. Start registers the nest with the web. SetEvent 1
 * or 2 spawns a spider at nestAnchor and sends it toward the web's stuck object with that mode
 * after attackDelayTime. SetEvent 3 reactivates the web after webResetTime. SpiderDie re-runs the
 * spider's event after spiderRespawnTime, or resets the web when the action is 0.
 */
using System.Collections;
using UnityEngine;

public class SpiderVertical_Nest : MonoBehaviour
{
	public GameObject currentWebVertical;

	protected InteractiveSpiderWebVertical spiderWebVertical;

	public GameObject spider;

	public Transform nestAnchor;

	public GameObject spiderEgg;

	public float attackDelayTime = 1.5f;

	public float webResetTime = 3f;

	public float spiderRespawnTime = 2f;

	protected GameObject newSpider;

	protected EnemyBugSpiderVerticle spiderScript;

	private void Start()
	{
		if (currentWebVertical != null)
		{
			spiderWebVertical = currentWebVertical.GetComponent<InteractiveSpiderWebVertical>();
			spiderWebVertical.nest = this;
		}
	}

	private void Update()
	{
	}

	/// <summary>
	/// Values other than 1, 2 and 3 do nothing.
	/// </summary>
	public void SetEvent(int interactEvent)
	{
		switch (interactEvent)
		{
		case 1:
			newSpider = Object.Instantiate(spider, nestAnchor.position, Quaternion.identity);
			spiderScript = newSpider.GetComponent<EnemyBugSpiderVerticle>();
			spiderScript.WaitAndMoveToward(spiderWebVertical.stuckObject, 1, attackDelayTime);
			spiderScript.belongedNest = this;
			break;
		case 2:
			newSpider = Object.Instantiate(spider, nestAnchor.position, Quaternion.identity);
			spiderScript = newSpider.GetComponent<EnemyBugSpiderVerticle>();
			spiderScript.WaitAndMoveToward(spiderWebVertical.stuckObject, 2, attackDelayTime);
			spiderScript.belongedNest = this;
			break;
		case 3:
			Invoke("ResetWebVerticle", webResetTime);
			break;
		}
	}

	private IEnumerator ResetEvent(int eventNumber)
	{
		yield return new WaitForSeconds(spiderRespawnTime);
		SetEvent(eventNumber);
	}

	public void ResetWebVerticle()
	{
		spiderWebVertical.SetActive(true);
	}

	public void SpiderDie(int spiderAction)
	{
		if (spiderAction == 0)
		{
			SetEvent(3);
		}
		else
		{
			// The same action is replayed after the delay, so a new spider replaces the dead one.
			StartCoroutine(ResetEvent(spiderAction));
		}
	}
}
