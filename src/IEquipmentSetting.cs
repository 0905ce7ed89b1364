/// <summary>
/// Equipment with a setting that can be switched.
/// </summary>
public interface IEquipmentSetting
{
    void EquipmaneSwitchSetting();
}
