/*
 * Puts the linked spider boss into test mode at start and toggles it in or out each time this
 * object is triggered.
 */
using UnityEngine;

public class SpiderBossTester : TriggeredObject
{
    public SpiderBossController spiderBossController;
    public Transform targetPos;
    public TextMesh statusText;

    protected override void Start()
    {
        base.Start();
        spiderBossController.SetTestMode(statusText);
    }

    public override void DoTrigger()
    {
        spiderBossController.ToggleState(targetPos);
    }
}
