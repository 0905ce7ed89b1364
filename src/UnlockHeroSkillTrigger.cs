/*
 * Grants temporary skills, either at start or when an object tagged Player enters the trigger,
 * then disables the component.
 */
using UnityEngine;

public class UnlockHeroSkillTrigger : MonoBehaviour {

  [SkillID]
  public short[] skillsToUnlock;

  public bool unlockOnStart;

  void Start() {
    if (unlockOnStart) {
      // The start unlock is scheduled with Invoke and no delay rather than called directly.
      Invoke("UnlockSkills", 0);
    }
  }

  void OnTriggerEnter2D(Collider2D other) {
    if (other.tag.Equals("Player")) {
      UnlockSkills();
    }

  }

  void UnlockSkills() {
    // With no LevelManager nothing is unlocked, but the component is still disabled.
    if (LevelManager.S != null) {
      LevelManager.S.UnlockTemporarySkills(skillsToUnlock);
    }

    enabled = false;
  }
}
