/*
 * Adds no members, so all behavior comes from PlatformBase.
 */
using UnityEngine;

public class PlatformSwitch : PlatformBase {

}
