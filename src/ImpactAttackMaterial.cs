/// <summary>
/// Materials a hit lands on; MusicManager gets it from the collider tag.
/// </summary>
public enum ImpactAttackMaterial
{
    GeneralSoft,
    GeneralHard,
    Metal,
    Flesh
}
