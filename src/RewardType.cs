/// <summary>
/// What a level reward gives.
/// </summary>
public enum RewardType
{
    UnlockWeaponBart,
    UnlockWeaponClu,
    UnlockWeaponKaiim,
    UnlockWeaponZula,
    UnlockSkillTurret,
    UnlockSkillTrap,
    UnlockShopItem,
    BagOfChips,
    RuinhunterPoints,
    UnlockHeartIncrease,
    UnlockTDBaseHeartIncrease,
    UpgradeWalletSize
}
