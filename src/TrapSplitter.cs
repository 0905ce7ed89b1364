using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prism that splits the player's shots: a projectile passing its ProjectileSplitter goes on and
/// two copies leave at +/- splitAngle; a melee weapon striking it fires projectilePrefab the same
/// way, away from the weapon.
/// </summary>
public class TrapSplitter : Trap
{
    public float splitAngle = 20f;
    public GameObject projectilePrefab;
    public float projectileSpeed = 10f;

    // Projectiles made or already split here, so copies are not split again as they leave.
    protected List<Projectile> _splitProjectiles = new List<Projectile>();

    protected override void Awake()
    {
        base.Awake();
        foreach (ProjectileSplitter splitter in GetComponentsInChildren<ProjectileSplitter>()) {
            splitter.SetTrapSplitter(this);
        }
    }

    public void OnProjectileEnter(Projectile projectile)
    {
        _splitProjectiles.RemoveAll(p => p == null);
        if (_state != BuildableState.Built || _splitProjectiles.Contains(projectile)) {
            return;
        }
        _splitProjectiles.Add(projectile);
        for (int sign = -1; sign <= 1; sign += 2) {
            GameObject go = Instantiate(projectile.gameObject, projectile.transform.position, Quaternion.identity);
            Projectile copy = go.GetComponent<Projectile>();
            copy.SetSource(projectile.source);
            copy.SetBullet(projectile.toward, projectile.bulletAngle + sign * splitAngle, projectile.speed);
            _splitProjectiles.Add(copy);
        }
    }

    public void OnDestructibleWeaponEnter(Collider2D weaponCollider)
    {
        if (_state != BuildableState.Built || projectilePrefab == null) {
            return;
        }
        // Shots leave on the far side from the weapon.
        Directions toward = weaponCollider.transform.position.x < transform.position.x ? Directions.RIGHT : Directions.LEFT;
        _splitProjectiles.RemoveAll(p => p == null);
        for (int sign = -1; sign <= 1; sign += 2) {
            GameObject go = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
            Projectile shot = go.GetComponent<Projectile>();
            shot.SetSource(this);
            shot.SetBullet(toward, sign * splitAngle, projectileSpeed);
            _splitProjectiles.Add(shot);
        }
    }
}
