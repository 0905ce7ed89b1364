/*
 * Adds only a DialogTrigger field to the weight-activated switch; the class is marked obsolete.
 */
using UnityEngine;

[System.Obsolete("Use the new Dialogue System instead")]
public class WeightActiveSwitchDialogTrigger : WeightActiveSwitch
{
    public DialogTrigger dialog;
}
