/*
 * Instead of being removed on death, the object hides, waits regenerateTime and returns at full
 * health. Start records the tag of each transform under objectRoot. On death, a coroutine disables
 * child renderers and colliders, waits, resets isDie and HP, writes the recorded tags back, fades
 * the renderers in over fadeDuration, and finally re-enables the colliders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(DestructibleHealth))]
public class RegeneratingDebris : MonoBehaviour
{
    protected DestructibleHealth health;
    public float regenerateTime = 5f;
    public float fadeDuration = 1f;

    Dictionary<Transform, string> transformToTagMap = new Dictionary<Transform, string>();

    private void Start()
    {
        health = GetComponent<DestructibleHealth>();
        health.SetHealthTextEnabled(false);

        health.SetDeathCallback(OnDeath);

        // Only transforms present at Start are recorded, so only their tags are restored.
        Transform[] transforms = health.objectRoot.GetComponentsInChildren<Transform>();
        foreach (Transform transform in transforms)
        {
            transformToTagMap.Add(transform, transform.tag);
        }
	}
	
	private void OnDeath()
	{
        StartCoroutine(RegenerateCoroutine());
	}

	protected IEnumerator RegenerateCoroutine()
	{
        // Disable visuals

        SpriteRenderer[] renderers = health.objectRoot.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer renderer in renderers)
        {
            renderer.enabled = false;
        }

        // Disable colliders

        Collider2D[] colliders = health.objectRoot.GetComponentsInChildren<Collider2D>();
        foreach (Collider2D collider in colliders)
        {
            collider.enabled = false;
        }

        // Wait and regenerate object

        yield return new WaitForSeconds(regenerateTime);

        health.isDie = false;
        health.IncreaseHealth(health.health.maxHP);

        foreach (KeyValuePair<Transform, string> keyValuePair in transformToTagMap)
        {
            keyValuePair.Key.tag = keyValuePair.Value;
        }

        // Re-enable visuals

        Color color = Color.white;
        float timeElapsed = 0f;

        while (timeElapsed < fadeDuration)
        {
            // Example: with fadeDuration 1, after 0.5 seconds the alpha is 0.5.
            color.a = Mathf.Min(timeElapsed / fadeDuration, 1f);

            foreach (SpriteRenderer renderer in renderers)
            {
                // Renderers captured at death may have been destroyed during the wait.
                if (renderer == null)
                {
                    continue;
                }

                renderer.enabled = true;
                renderer.color = color;
            }

            yield return null;

            timeElapsed += Time.deltaTime;
        }

        // Re-enable colliders

        foreach (Collider2D collider in colliders)
        {
            collider.enabled = true;
        }
    }

}
