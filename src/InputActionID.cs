/// <summary>
/// The input action ids; each value is the id of the matching action of the input library.
/// </summary>
public enum InputActionID
{
    Move = 0,
    MoveVertical = 1,
    Jump = 2,
    Attack = 3,
    SubAbility = 4,
    Build = 5,
    SwitchWeapon = 6,
    SwitchCharacterLeft = 7,
    SwitchCharacterRight = 8,
    ToggleCharacter = 9,
    Start = 10,
    Pause = 11,
    LB = 12,
    RB = 13,
    Confirm = 14,
    Cancel = 15,
    UIMove = 16,
    UIMoveVertical = 17,
    UISubmit = 18,
    UICancel = 19,
    UIToggle = 20,
    UILeftTrigger = 21,
    UIRightTrigger = 22,
    Horizontal = 23,
    Vertical = 24,
    UIHorizontal = 25,
    UIVertical = 26,
    Up = 27,
    Down = 28,
    Left = 29,
    Right = 30,
    AllDirections = 31
}
