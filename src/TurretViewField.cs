/*
 * Forwards trigger enters and exits of colliders whose layer is in whatIsTriggered to the
 * IViewField on bindTurret, tagged with viewFieldNumber.
 */
using UnityEngine;

[System.Obsolete("Use ViewField instead")]
public class TurretViewField : MonoBehaviour {
	public LayerMask whatIsTriggered;
	public GameObject bindTurret;
	public IViewField bindTurretViewField;
	
	public int viewFieldNumber=1;
	// Use this for initialization
	void Start () {
		bindTurretViewField=bindTurret.GetComponent<IViewField>();
	}
	
	
	protected virtual void OnTriggerEnter2D(Collider2D collider) {
		// Layer test: layer 8 gives 1<<8 = 256, which is matched against the mask bits.
		if( ((1<<collider.gameObject.layer)&(int)whatIsTriggered)!=0 ) {
			bindTurretViewField.SeeTargetIn(viewFieldNumber,collider.gameObject);
		}
	}
	
	protected virtual void OnTriggerExit2D(Collider2D collider) {
		if( ((1<<collider.gameObject.layer)&(int)whatIsTriggered)!=0 ) {
			bindTurretViewField.SeeTargetOut(viewFieldNumber,collider.gameObject);
		}
	}
}
