/// <summary>
/// How a machine (platform, wind machine, sentry) is driven: always on, on a timer, while a
/// target is in range, or by a switch.
/// </summary>
public enum MachineTypes
{
    NONE,
    ALWAYS,
    TIME_BASED,
    WHILE_IN_RANGE,
    SWITCH_BASE,
    SWITCH_ONETIME,
    SWITCH_HOLD,
    SWITCH_TURNBASED
}
