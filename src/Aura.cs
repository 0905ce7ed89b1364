using UnityEngine;

public class Aura : MonoBehaviour {

    //target building
    public DestructibleBuilding bindBuilding;

    //effect along this time
	public float existTime;

	//Aura exist with targetbuilding at the beginning, absorb damage, and rend when end of time.
	public virtual void SetAura (DestructibleBuilding targetBuilding) {
		bindBuilding = targetBuilding;
		// Invoke looks the method up by name, so renaming DestroyAura stops the timeout without a
		// compile error.
		Invoke("DestroyAura", existTime);
	}
	
    //for exist damage absorb
    public bool canAbsorbDamage;

    //if building be attack, it will check and absorb the damage first.
	public virtual void AbsorbDamage(int damage) {
	}
		
	public void DestroyAura() {
		bindBuilding.RemoveAura();
		Destroy(gameObject);
	}

}
