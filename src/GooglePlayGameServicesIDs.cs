/// <summary>
/// Achievement identifiers as constants: one per each of three packs, one for all packs and one for
/// the final level's secret solution.
/// </summary>
public static class GooglePlayGameServicesIDs
{
    public const string achievement_completed_pack_1 = "CgkIexample0001EAIQAQ";
    public const string achievement_completed_pack_2 = "CgkIexample0001EAIQAg";
    public const string achievement_completed_pack_3 = "CgkIexample0001EAIQAw";
    public const string achievement_completed_all_packs = "CgkIexample0001EAIQBA";
    public const string achievement_completed_final_level_secret_solution = "CgkIexample0001EAIQBQ";
}
