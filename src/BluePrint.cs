/*
 * Holds serialized unlock and placement settings only; it has no behaviour and is marked obsolete.
 */
using UnityEngine;

[System.ObsoleteAttribute]
public class BluePrint : MonoBehaviour
{
    public HeroTypes unlockHeroType;
    public int unlockItemNumber;
    public int unlockItemLevel;
    public LayerMask whatIsGround;
    public SliderJoint2D objectSlideJoint;

    public float delayActiveTime;

}
