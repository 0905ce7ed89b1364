/*
 * Swings the object like a pendulum and draws a chain to an anchor with a line renderer. Start
 * measures the radius as the distance to the anchor. Update sets the angle to maxRotation times a
 * sine of time and places the object at that angle below its parent's origin.
 */
using UnityEngine;

public class SwingPlatform :MonoBehaviour {
    public Transform anchor;
    public float radius;//相对锚点的高度
    public float speed = 1.0f;//旋转速度
    public float maxRotation = 30.0f;//最大旋转角度
    public LineRenderer chainRender;

    [FMODUnity.EventRef]
    public string sfxEvent;//将宏的处理交给策划进行

    void Start() {
        radius = Vector3.Distance(anchor.position, transform.position);
        chainRender.useWorldSpace = true;
        chainRender.SetPosition(0, anchor.position);
        chainRender.SetPosition(1, transform.position);
        // Tiles the chain texture twice per unit of radius.
        chainRender.material.mainTextureScale = new Vector2(radius * 2.0f, 1.0f);
        chainRender.sortingLayerName = "BackGround";
    }

    void Update() {
        float rad = maxRotation * Mathf.Sin(Time.time * speed) * Mathf.Deg2Rad;
        // At 30 degrees the local offset is about (0.5r, -0.87r); the position is local to the
        // parent, while the radius was measured to the anchor in world space.
        transform.localPosition = new Vector3(radius * Mathf.Sin(rad), -radius * Mathf.Cos(rad), 0.0f);
        chainRender.SetPosition(1, transform.position);
    }
}
