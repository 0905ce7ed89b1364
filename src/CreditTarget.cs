/*
 * Drives one scrolling backer name in the credits minigame. Init colours it and fades it in. A hit
 * that lands once the name is fully visible asks the minigame for a drop and fades it quickly,
 * while a scroll-out fade also keeps moving it. Both fades end in OnFadeOutComplete, which hands
 * the object back to the minigame's pool. The box collider's enabled flag marks a live target:
 * Init sets it and the first hit clears it.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;

public class CreditTarget : MonoBehaviour
{
	public TextMesh textMesh;
	public Destructible destructible;
	public BoxCollider2D boxCollider;

	private CreditsMinigame         _minigame;
	private CreditsMinigame.PointColorThreshold _pointColorThreshold;

	//----------------------------------------------------------------------------------------------------------------------
	private void Start()
	{
		// Subscribed once in Start; a reused pooled copy keeps the subscription, so Init does not
		// add it again.
		destructible.DamageTriggerInEvent += OnDamageTriggerIn;
	}

	//----------------------------------------------------------------------------------------------------------------------
	private void OnDisable()
	{
		// Cancels running fades when the object is disabled, so a tween from its previous use
		// cannot touch it after reuse.
		if (LeanTween.isTweening(gameObject))
		{
			LeanTween.cancel(gameObject);
		}
	}

	//----------------------------------------------------------------------------------------------------------------------
	public void Init(CreditsMinigame minigame, string backerName, CreditsMinigame.PointColorThreshold pointColorThreshold)
	{
		_minigame                   = minigame;
		_pointColorThreshold        = pointColorThreshold;
		textMesh.text               = backerName;
		boxCollider.enabled         = true;

		Color textColor = _pointColorThreshold.color;
		// Starts fully transparent; the tween then raises alpha from 0 to 1.
		textColor.a = 0.0f;
		textMesh.color = textColor;

		LeanTween.value(gameObject, UpdateFade, 0.0f, 1.0f, _minigame.nameFadeInOutTime);
    }

	//----------------------------------------------------------------------------------------------------------------------
	public void FadeOutAndReturnToPool()
	{
		// A hit target is already fading, so it is not given a second fade.
		if (!boxCollider.enabled) return;

		LTDescr   tween   = LeanTween.value(gameObject, UpdateFadeOutAndScroll, 1.0f, 0.0f, _minigame.nameFadeInOutTime);
		tween.setOnComplete(OnFadeOutComplete);
	}

	//----------------------------------------------------------------------------------------------------------------------
	private void OnFadeOutComplete()
	{
		_minigame.OnTargetFadeOut(this);
	}

	//----------------------------------------------------------------------------------------------------------------------
	private void OnDamageTriggerIn(DestructibleDamage damage)
	{
		// Names still fading in, with alpha below 1, ignore damage, so only fully shown names can
		// be scored.
		if (textMesh.color.a < 1.0f)
		{
			return;
		}

		if (!boxCollider.enabled) return;
		// Clearing the flag before scoring stops a second hit during the fade from scoring again.
		boxCollider.enabled = false;

		_minigame.OnHitTarget(this, _pointColorThreshold);

		LTDescr   tween   = LeanTween.value(gameObject, UpdateFade, 1.0f, 0.0f, _minigame.nameHitFadeTime);
		tween.setOnComplete(OnFadeOutComplete);
	}

	//----------------------------------------------------------------------------------------------------------------------
	private void UpdateFade(float alpha)
	{
		Color textColor = textMesh.color;
		textColor.a = alpha;
		textMesh.color = textColor;
	}

	//----------------------------------------------------------------------------------------------------------------------
	private void UpdateFadeOutAndScroll(float alpha)
	{
		UpdateFade(alpha);

		// Once Play drops the name from its active list, it no longer moves it, so this fade keeps
		// the name moving at the same velocity.
		Vector2  offset   = Time.deltaTime * _minigame.nameVelocity;
		transform.Translate(offset);
	}
}
