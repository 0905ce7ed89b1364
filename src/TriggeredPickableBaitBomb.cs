/*
 * A bait that becomes a timed bomb when picked up. Pickup schedules the DestructibleWeapon's
 * destruction after delayExplodeTime seconds and starts StartFlash. StartFlash pulses the sprite
 * colour and light intensity while the body grows toward explodeSize.
 */
using System.Collections;
using UnityEngine;

public class TriggeredPickableBaitBomb : TriggeredPickableBait
{
	public GameObject bombBody;

	public DestructibleWeapon destructibleBomb;

	public Color flashColor;

	protected SpriteRenderer bombSprite;

	public Light bombLight;

	public float delayExplodeTime = 4f;

	public Vector3 explodeSize = new Vector3(1.3f, 1.3f, 1f);

	protected bool isDecrease = true;

	protected override void Start()
	{
		base.Start();
		bombSprite = bombBody.GetComponent<SpriteRenderer>();
		// Replaces any inspector value with the bomb body's own component.
		destructibleBomb = bombBody.GetComponent<DestructibleWeapon>();
		bombLight.color = flashColor;
	}

	protected override void ObjectPicked()
	{
		base.ObjectPicked();
		destructibleBomb.WaitAndDestroy(delayExplodeTime);
		StartCoroutine("StartFlash");
	}

	private IEnumerator StartFlash()
	{
		// Length in seconds of one half-pulse. It drops by 0.05 after each half-pulse while above
		// 0.1 (0.5, 0.45, 0.4, ...), so the flashing speeds up.
		float flashFrequency = 0.5f;
		float startTime = Time.time;
		float flashTime = Time.time;
		// flashFrequency never falls to zero, so the loop ends only when the coroutine is stopped.
		while (flashFrequency > 0f)
		{
			float t = (Time.time - flashTime) / flashFrequency;
			if (isDecrease)
			{
				bombSprite.color = Color.Lerp(Color.white, flashColor, t);
				bombLight.intensity = Mathf.Lerp(0f, 8f, t);
			}
			else
			{
				bombSprite.color = Color.Lerp(flashColor, Color.white, t);
				bombLight.intensity = Mathf.Lerp(8f, 0f, t);
			}
			// Growth uses total elapsed time: 2 s into a 4 s delay with the default size, the
			// scale is about (1.15, 1.15, 1). Lerp clamps after the delay.
			bombBody.transform.localScale = Vector3.Lerp(Vector3.one, explodeSize, (Time.time - startTime) / delayExplodeTime);
			yield return null;
			// t was computed before the yield, so the flip happens one frame after t passes 1;
			// Lerp clamps t, holding the end colour for that frame.
			if (t > 1f)
			{
				flashTime = Time.time;
				isDecrease = !isDecrease;
				if (flashFrequency > 0.1f)
				{
					flashFrequency -= 0.05f;
				}
			}
		}
	}
}
