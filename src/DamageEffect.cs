/// <summary>
/// The status effect a hero or Kobo is under; an effect with no element marks being stuck in a
/// web.
/// </summary>
public class DamageEffect
{
    public DamageElements damageElement;
    public DamageTypes damageType;

    public DamageEffect()
    {
    }

    public DamageEffect(DamageElements element)
    {
        damageElement = element;
    }
}
