/*
 * Cycles a display sprite through the sprites of itemPrefabs on a timer. Each time the linked
 * DestructibleHealth loses hp, it spawns the prefab at the current index with a random bounce
 * velocity. The hp-changed handler then restarts the cycling coroutine after a pause, so the
 * shared _itemIndex decides which prefab a hit yields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A health block that shows alternating prefabs sprites while it has health.
/// When the block is hit, the current prefab is spawned and the block shows no sprite until roulette
/// shows the next prefab.
/// </summary>
public class RouletteBlock : MonoBehaviour {

    public SpriteRenderer itemRenderer;
    public float rouletteSpeed = 0.5f;

    public List<GameObject> itemPrefabs;
    public Vector2 bounceForceMin = new Vector2(-5, 10);
    public Vector2 bounceForceMax = new Vector2(5, 15);

    public DestructibleHealth health;
    private List<Sprite> _itemSprites = new List<Sprite>();
    private int _lastHp;
    private int _itemIndex;

    private Coroutine _rouletteCoroutine;

    void Start()
    {
        foreach (var item in itemPrefabs) {
            // Sprites are cached in prefab order, so _itemIndex selects both the shown sprite and
            // the spawned prefab.
            var renderer = item.GetComponentInChildren<SpriteRenderer>();
            _itemSprites.Add(renderer.sprite);
        }
        if (health == null) {
            health = GetComponent<DestructibleHealth>();
            if (health == null) {
                Debug.LogError(this + ": is missing DestructibleHealth");
                return;
            }
        }
        _lastHp = health.GetHp();
        health.hpChangedEvent += OnHpChanged;

        _rouletteCoroutine = StartCoroutine(RouletteCoroutine(0f));
    }

    protected void OnHpChanged()
    {
        int curHp = health.GetHp();
        // This is positive only when hp is lost: with 5 hp before and 3 after, the change is 2,
        // while heals just update _lastHp.
        int hpChange = _lastHp - curHp;
        _lastHp = curHp;

        if (hpChange <= 0) {
            return;
        }

        var prefab = itemPrefabs[_itemIndex];
        var pos = itemRenderer.transform.position;
        var itemGo = Instantiate(prefab, pos, Quaternion.identity);
        var force = new Vector2(
            Random.Range(bounceForceMin.x, bounceForceMax.x),
            Random.Range(bounceForceMin.y, bounceForceMax.y));
        itemGo.GetComponent<Rigidbody2D>().velocity = force;

        StopCoroutine(_rouletteCoroutine);
        itemRenderer.sprite = null;

        // Waits at least 0.1 s, or the health's invincible time if that is longer, before showing
        // the next item.
        float startDelay = Mathf.Max(health.invincibleTime, 0.1f);
        _rouletteCoroutine = StartCoroutine(RouletteCoroutine(startDelay));
    }

    protected IEnumerator RouletteCoroutine(float startDelay)
    {
        yield return new WaitForSeconds(startDelay);
        while (true) {
            yield return new WaitForSeconds(rouletteSpeed);

            ++_itemIndex;
            // Wraps the index, so with three items it goes 0, 1, 2, 0.
            _itemIndex %= _itemSprites.Count;
            itemRenderer.sprite = _itemSprites[_itemIndex];
        }
    }

}
