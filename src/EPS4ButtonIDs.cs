/// <summary>
/// Element ids of the PS4 pad buttons read by id.
/// </summary>
public enum EPS4ButtonIDs
{
    TOUCHPAD,
    RIGHT_STICK
}
