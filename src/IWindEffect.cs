/// <summary>
/// Something a WindField pushes; told when it enters and leaves the field.
/// </summary>
public interface IWindEffect
{
    void EnterWindField(WindField enterWindField);
    void ExitWindField(WindField exitWindField);
}
