using UnityEngine;

/// <summary>
/// Told by a bound ViewField or TurretViewField when a target enters or leaves it; the number
/// says which view field.
/// </summary>
public interface IViewField
{
    void SeeTargetIn(int viewFieldNum, GameObject target);
    void SeeTargetOut(int viewFieldNum, GameObject target);
}
