/// <summary>
/// Something an ActiveSpeedPlatform speeds up while it stands on it.
/// </summary>
public interface ISpeedPlatform
{
    void EnterSpeedPlatform();
    void ExitSpeedPlatform();
}
