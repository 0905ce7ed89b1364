/*
 * Shows an arrow sprite on the edge of the active camera's view, pointing toward a bound enemy or
 * spawn point while that target is off-screen. The SetTarget overloads pick the target and, for
 * enemies and spawn points, the sprite and tint. Each frame Update reads the CameraManager and
 * GameManager singletons, hides the arrow when it should not show, and otherwise clamps the
 * camera-to-target direction onto the view rectangle to place and rotate the arrow.
 */
using UnityEngine;

public class EnemyIndicator : MonoBehaviour
{
	public Transform bindEnemy;
	public SpriteRenderer arrowRender;

	public Sprite enemyArrowSprite;
	public Sprite spawnPointSprite;

	/// <summary>
	/// Cached in Start, which Unity runs before the first Update.
	/// </summary>
	private Transform _transform;

	// Use this for initialization
	void Start () 
	{
		_transform = transform;
	}

	/// <summary>
	/// Changes only the target, keeping whatever sprite and color were set before.
	/// </summary>
	public void SetTarget(Transform targetSelf)
	{
		bindEnemy = targetSelf;
	}

	public void SetTarget(Enemy enemy)
	{
		bindEnemy = enemy.transform;
	
		arrowRender.sprite = enemyArrowSprite;
		
		EquipmentColor enemyColor = enemy.destructible._equipmentColor;
		// Tints by the enemy's first equipment color type, or white when it has none.
		arrowRender.color = enemyColor != null ? DamageManager.Instance.GetTintColor(enemyColor.colorType1) : Color.white;
	}
	
	public void SetTarget(SpawnPoint sp, Color color)
	{
		bindEnemy = sp.transform;

		arrowRender.sprite = spawnPointSprite;
		arrowRender.color = color;
	}
	
	// Update is called once per frame
	void Update () 
	{
		CameraManager camManager = CameraManager.S;
		CameraMain cam = camManager.GetActiveCamera();

		// The arrow is hidden when the camera is missing or disabled, the screen is split, the
		// camera is not in normal status, or the game is not in progress.
		if (cam.camera == null || !cam.camera.enabled || camManager.GetIsScreenSplit() || camManager.cameraStatus != CameraStatuses.NORMAL || GameManager.S.currentGameStatus != GameStatuses.IN_GAME)
		{
			arrowRender.enabled = false;
			return;
		}
		
		Vector2 bottomLeft = cam.bottomCorner;
		Vector2 topRight = cam.topCorner;
		
		Vector2 playerPos = bindEnemy.position;
		// Targets inside the rectangle from bottomCorner to topCorner are visible, so they get no
		// arrow.
		bool isOutsideBounds = playerPos.x > topRight.x || playerPos.x < bottomLeft.x || playerPos.y > topRight.y || playerPos.y < bottomLeft.y;
		
		if (!isOutsideBounds)
		{
			arrowRender.enabled = false;
			return;
		}
		
		arrowRender.enabled = true;
		
		Vector2 cameraPos = cam.transform.position;
		Vector2 originalDir = playerPos - cameraPos;
		
		
		Vector2 xLimitDir1 = bottomLeft - cameraPos;
		Vector2 xLimitDir2 = topRight - cameraPos;
		
		Vector2 limitDir = Vector2.zero;
		// Clamps x to the view edge and scales y by the same ratio to keep the direction: camera
		// at origin, left edge -8, target (-16,4) gives (-8,2).
		if(originalDir.x < xLimitDir1.x)
		{
			limitDir.x = xLimitDir1.x;
			limitDir.y = (originalDir.y/originalDir.x) * limitDir.x;
			originalDir = limitDir;
		}
		else if(originalDir.x > xLimitDir2.x)
		{
			limitDir.x = xLimitDir2.x;
			limitDir.y = (originalDir.y/originalDir.x) * limitDir.x;
			originalDir = limitDir;
		}
		
		
		// Clamps y the same way, starting from the x-clamped direction: top edge 5 and direction
		// (8,10) give (4,5).
		if(originalDir.y < xLimitDir1.y)
		{
			limitDir.y = xLimitDir1.y;
			limitDir.x = limitDir.y * (originalDir.x/originalDir.y);
		}
		else if(originalDir.y > xLimitDir2.y)
		{
			limitDir.y = xLimitDir2.y;
			limitDir.x = limitDir.y * (originalDir.x/originalDir.y);
		}
		
		// Places the arrow on the border of the view rectangle.
		_transform.position = cameraPos + limitDir;
		
		
		Vector2 newDir = originalDir.normalized;
		// Rotates about z by the signed angle from Vector2.right to the target direction.
		float angle = DirectionUtil.GetSignedAngle(Vector2.right, newDir);
		
		_transform.localEulerAngles = new Vector3(0, 0, angle);
	}
}
