namespace MarchServiceClient
{
    /// <summary>
    /// The march definitions (a march's marchDef) the client tells apart; a march's definition is
    /// named by its march type.
    /// </summary>
    public static class Constants
    {
        public const string MONSTER_COMBAT_MARCH_DEF_NAME = MarchService.MarchType.MONSTER_COMBAT;
        public const string PVP_COMBAT_MARCH_DEF_NAME = MarchService.MarchType.PLAYER_COMBAT;
        public const string GATHERING_MARCH_DEF_NAME = MarchService.MarchType.GATHERING;
        public const string MARCH_REINFORCE = MarchService.MarchType.REINFORCE;
    }
}
