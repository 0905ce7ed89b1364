using System.Collections.Generic;

/// <summary>
/// Base of enum-like classes whose values have a name and an index. Each value registers itself
/// by name in instance when it is created.
/// </summary>
public abstract class StringEnums
{
    public static readonly Dictionary<string, StringEnums> instance = new Dictionary<string, StringEnums>();

    private readonly int _value;
    private readonly string _name;

    protected StringEnums(int a_iValue, string a_strName)
    {
        _value = a_iValue;
        _name = a_strName;
        instance[a_strName] = this;
    }

    public int GetIndex()
    {
        return _value;
    }

    public override string ToString()
    {
        return _name;
    }
}
