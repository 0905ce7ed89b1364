/// <summary>
/// A web that holds a caught object until it struggles free.
/// </summary>
public interface ISpiderWeb
{
    bool ObjectStruggle();
    void ReleaseObject();
}
