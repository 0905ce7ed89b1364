// Stand-in for the LeanTween tweening library: real tweens that interpolate over the engine's frames and fire their callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens run on a per-frame updater. Each factory method registers a descriptor through Add, which
/// creates the hidden runner object on first use and puts the tween in one shared static list.
/// Every frame the runner steps each live tween by scaled or unscaled delta time and drops tweens
/// whose target has been destroyed. A tween is removed before its onComplete is called, once its
/// last leg ends. Step uses up the delay first, reads the start values from the target on the first
/// active frame rather than at creation, then eases the ratio and writes the result back. The enum
/// offers only five easings, where LeanTween's LeanTweenType has many more.
/// </summary>
public enum LeanTweenType { linear, easeInSine, easeOutSine, easeOutBack, easeOutElastic }

/// <summary>
/// Runs every tween once a frame. Lives on a hidden object made on first use and kept across
/// scene loads.
/// </summary>
public class LeanTweenRunner : MonoBehaviour
{
    void Update() { LeanTween.UpdateAll(); }

    void OnDestroy() { LeanTween.Clear(this); }
}

/// <summary>
/// This is a static class, whereas LeanTween's own class is a MonoBehaviour that sits on the
/// "~LeanTween" object; here LeanTweenRunner takes that role.
/// </summary>
public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTweenRunner runner;
    static int counter;

    static LTDescr Add(LTDescr.Kind kind, GameObject target, float time)
    {
        if (runner == null)
        {
            GameObject go = new GameObject("~LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTweenRunner>();
        }
        // The id holds a free slot number in its low 16 bits and a counter above it, so the id
        // of a finished tween never matches a newer tween that reuses its slot.
        int slot = 0;
        while (tweens.Exists(t => t.slot == slot)) slot++;
        counter = counter % 32767 + 1;
        // Slots are found here without any cap, whereas LeanTween draws them from a fixed pool of
        // 400 unless init sets another size.
        LTDescr d = new LTDescr(kind, target, time, slot, counter);
        tweens.Add(d);
        return d;
    }

    internal static void Clear(LeanTweenRunner dying)
    {
        if (runner != dying) return;
        tweens.Clear();
        runner = null;
    }

    internal static void UpdateAll()
    {
        foreach (LTDescr t in tweens.ToArray())
        {
            if (t.removed) continue;
            if (t.target == null) { Remove(t); continue; }
            if (t.paused) continue;
            if (t.Step(t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime))
            {
                Remove(t);
                if (t.onComplete != null) t.onComplete();
            }
        }
    }

    static void Remove(LTDescr t)
    {
        t.removed = true;
        tweens.Remove(t);
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Move, gameObject, time);
        d.toV = to;
        return d;
    }

    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.MoveRect, rectTransform.gameObject, time);
        d.rect = rectTransform;
        d.toV = to;
        return d;
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.MoveLocal, gameObject, time);
        d.toV = to;
        return d;
    }

    /// <summary>Turns the euler angles to <paramref name="to"/>, each axis the short way round.</summary>
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Rotate, gameObject, time);
        d.toV = to;
        return d;
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Scale, gameObject, time);
        d.toV = to;
        return d;
    }

    /// <summary>Tweens the colour of the object's SpriteRenderer (or its Renderer's material).</summary>
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Color, gameObject, time);
        d.toC = to;
        return d;
    }

    /// <summary>Tweens the alpha of the object's SpriteRenderer (or its Renderer's material).</summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Alpha, gameObject, time);
        d.toF = to;
        return d;
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.AlphaCanvas, canvasGroup.gameObject, time);
        d.canvasGroup = canvasGroup;
        d.toF = to;
        return d;
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.ValueFloat, gameObject, time);
        d.fromF = from;
        d.toF = to;
        d.onUpdateFloat = callOnUpdate;
        return d;
    }

    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.ValueColor, gameObject, time);
        d.fromC = from;
        d.toC = to;
        d.onUpdateColor = callOnUpdate;
        return d;
    }

    /// <summary>Stops every tween on the object without calling onComplete.</summary>
    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr t in tweens.ToArray())
        {
            if (t.target == gameObject) Remove(t);
        }
    }

    /// <summary>Stops the tween with this id (if it still runs) without calling onComplete.</summary>
    public static void cancel(int uniqueId)
    {
        LTDescr t = tweens.Find(x => x.uniqueId == uniqueId);
        if (t != null) Remove(t);
    }

    public static void pause(GameObject gameObject)
    {
        foreach (LTDescr t in tweens) if (t.target == gameObject) t.paused = true;
    }

    public static void resume(GameObject gameObject)
    {
        foreach (LTDescr t in tweens) if (t.target == gameObject) t.paused = false;
    }

    public static bool isTweening(GameObject gameObject)
    {
        return tweens.Exists(t => t.target == gameObject);
    }
}

/// <summary>One tween: what it changes, from and to what, its timing, easing, loops and callbacks.</summary>
public class LTDescr
{
    internal enum Kind { Move, MoveRect, MoveLocal, Rotate, Scale, Color, Alpha, AlphaCanvas, ValueFloat, ValueColor }

    internal readonly Kind kind;
    internal readonly GameObject target;
    internal readonly int slot;
    readonly int count;
    readonly float time;
    internal RectTransform rect;
    internal CanvasGroup canvasGroup;
    internal Vector3 fromV, toV;
    internal Color fromC, toC;
    internal float fromF, toF;
    internal Action<float> onUpdateFloat;
    internal Action<Color> onUpdateColor;
    internal Action onComplete;
    internal bool ignoreTimeScale;
    internal bool paused;
    internal bool removed;
    float delay;
    float passed;
    bool started;
    bool forward = true;
    int legsLeft = 1;   // -1: loops for ever
    bool pingPong;
    bool recursive;
    LeanTweenType ease = LeanTweenType.linear;
    float overshoot = 1f;

    internal LTDescr(Kind kind, GameObject target, float time, int slot, int count)
    {
        this.kind = kind;
        this.target = target;
        this.time = time;
        this.slot = slot;
        this.count = count;
    }

    public int uniqueId { get { return slot | (count << 16); } }

    public int id { get { return uniqueId; } }

    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    public LTDescr setOnUpdate(Action<Color> onUpdate) { onUpdateColor = onUpdate; return this; }

    public LTDescr setDelay(float delay) { this.delay = delay; return this; }

    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }

    public LTDescr setEaseOutElastic() { ease = LeanTweenType.easeOutElastic; return this; }

    /// <summary>How far easeOutBack swings past the end: 1 is the usual amount, 2 twice it.</summary>
    public LTDescr setOvershoot(float overshoot) { this.overshoot = overshoot; return this; }

    /// <summary>Goes to the end and back for ever.</summary>
    public LTDescr setLoopPingPong() { return setLoopPingPong(-1); }

    /// <summary>Goes to the end and back <paramref name="loops"/> times (-1: for ever).</summary>
    public LTDescr setLoopPingPong(int loops)
    {
        pingPong = true;
        legsLeft = loops < 0 ? -1 : Math.Max(1, loops) * 2;
        return this;
    }

    public LTDescr setIgnoreTimeScale(bool ignore) { ignoreTimeScale = ignore; return this; }

    /// <summary>Colour and alpha tweens also change the object's children.</summary>
    public LTDescr setRecursive(bool recursive) { this.recursive = recursive; return this; }

    /// <summary>Advances the tween by dt seconds; true when it has finished.</summary>
    internal bool Step(float dt)
    {
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f) return false;
            dt = -delay;
            delay = 0f;
        }
        if (!started)
        {
            started = true;
            TakeStartValues();
        }
        passed += dt;
        bool legDone = passed >= time;
        float ratio = legDone ? 1f : passed / time;
        Apply(Ease(forward ? ratio : 1f - ratio));
        if (!legDone) return false;
        if (legsLeft > 0) legsLeft--;
        if (legsLeft == 0) return true;
        passed = time > 0f ? passed - time : 0f;
        if (pingPong) forward = !forward;
        return false;
    }

    void TakeStartValues()
    {
        Transform tr = target.transform;
        switch (kind)
        {
            case Kind.Move: fromV = tr.position; break;
            case Kind.MoveRect: fromV = rect.anchoredPosition; break;
            case Kind.MoveLocal: fromV = tr.localPosition; break;
            case Kind.Scale: fromV = tr.localScale; break;
            case Kind.Rotate:
                fromV = tr.eulerAngles;
                toV = new Vector3(Closest(fromV.x, toV.x), Closest(fromV.y, toV.y), Closest(fromV.z, toV.z));
                break;
            case Kind.Color: fromC = GetColor(target); break;
            case Kind.Alpha: fromF = GetColor(target).a; break;
            case Kind.AlphaCanvas: fromF = canvasGroup.alpha; break;
        }
    }

    static float Closest(float from, float to)
    {
        float diff = (to - from) % 360f;
        if (diff > 180f) diff -= 360f;
        if (diff < -180f) diff += 360f;
        return from + diff;
    }

    void Apply(float f)
    {
        Transform tr = target.transform;
        Vector3 v = fromV + (toV - fromV) * f;
        float a = fromF + (toF - fromF) * f;
        Color c = new Color(fromC.r + (toC.r - fromC.r) * f, fromC.g + (toC.g - fromC.g) * f,
            fromC.b + (toC.b - fromC.b) * f, fromC.a + (toC.a - fromC.a) * f);
        switch (kind)
        {
            case Kind.Move: tr.position = v; break;
            case Kind.MoveRect: rect.anchoredPosition = v; break;
            case Kind.MoveLocal: tr.localPosition = v; break;
            case Kind.Scale: tr.localScale = v; break;
            case Kind.Rotate: tr.eulerAngles = v; break;
            case Kind.Color:
                SetColor(tr, c, false);
                if (onUpdateColor != null) onUpdateColor(c);
                break;
            case Kind.Alpha: SetColor(tr, new Color(0f, 0f, 0f, a), true); break;
            case Kind.AlphaCanvas: canvasGroup.alpha = a; break;
            case Kind.ValueFloat: if (onUpdateFloat != null) onUpdateFloat(a); break;
            case Kind.ValueColor: if (onUpdateColor != null) onUpdateColor(c); break;
        }
    }

    /// <summary>The colour of the object's SpriteRenderer, else of its Renderer's material, else white.</summary>
    static Color GetColor(GameObject go)
    {
        SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
        if (sprite != null) return sprite.color;
        Renderer renderer = go.GetComponent<Renderer>();
        if (renderer != null && renderer.material != null) return renderer.material.color;
        return Color.white;
    }

    void SetColor(Transform tr, Color c, bool alphaOnly)
    {
        SpriteRenderer sprite = tr.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.color = alphaOnly ? new Color(sprite.color.r, sprite.color.g, sprite.color.b, c.a) : c;
        }
        else
        {
            Renderer renderer = tr.GetComponent<Renderer>();
            if (renderer != null && renderer.material != null)
            {
                Color old = renderer.material.color;
                renderer.material.color = alphaOnly ? new Color(old.r, old.g, old.b, c.a) : c;
            }
        }
        if (recursive)
        {
            for (int i = 0; i < tr.childCount; i++) SetColor(tr.GetChild(i), c, alphaOnly);
        }
    }

    float Ease(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
            case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            case LeanTweenType.easeOutBack:
            {
                float s = 1.70158f * overshoot;
                float u = t - 1f;
                return u * u * ((s + 1f) * u + s) + 1f;
            }
            case LeanTweenType.easeOutElastic:
            {
                if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                const float period = 0.3f;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - period / 4) * (2 * Math.PI) / period)) + 1f;
            }
            default: return t;
        }
    }
}
