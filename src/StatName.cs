/// <summary>
/// The tracked stats; each member name is the stat key sent to the platform.
/// </summary>
public enum StatName
{
    stat_kill_count,
    stat_resource_count,
    stat_chip_count,
    stat_relic_count,
    stat_purchase_count,
    stat_build_count,
    stat_fusion_count,
    stat_character_count,
    stat_dialog_rp_count,
    stat_complete_area,
    stat_complete_area_deathless,
    stat_complete_game_hard,
    stat_complete_game_insane,
    stat_complete_game_deathless,
    stat_kill_ks_spider,
    stat_kill_ks_samurai,
    stat_kill_ks_dragon
}
