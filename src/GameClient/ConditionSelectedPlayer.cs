/*
 * Condition that tests which kind of player is selected: none, the local player, the local
 * player's liege, or one of its vassals. It reads PlayerModel from the service provider and
 * allegiance data from AllegianceModel.Current, and turns any exception into false.
 */
using GameShared.ClientLogic;
using Turbine;

namespace GameClient
{
    internal class ConditionSelectedPlayer : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            // parameters[0] is one of None, Player, Liege or Bannerman. Any other value, or an
            // exception, gives false.
            if (parameters.Length == 0)
            {
                // Empty parameters give false before any service is touched.
                return false;
            }

            try
            {
                var playerModel = ServiceProviderExtensions.GetRequiredService<PlayerModel>(ServiceProvider.Current);
                var selectedPosition = parameters[0];
                
                if (playerModel.SelectedPlayer == null)
                {
                    // Without a selection, only "None" passes. With a selection, "None" fails.
                    return selectedPosition == "None";
                }
                else if (selectedPosition == "Player")
                {
                    // Matches by PlayerId, not by object reference.
                    return playerModel.SelectedPlayer.PlayerId == playerModel.MyPlayer.PlayerId;
                }
                else if (selectedPosition == "Liege")
                {
                    var allegiance = GameClient.Allegiance.AllegianceModel.Current.MyAllegiance.Bannermen;
                    // Each missing allegiance link gives false instead of throwing.
                    return allegiance != null && allegiance.Liege != null && playerModel.SelectedPlayer.PlayerId == allegiance.Liege.PlayerID;
                }
                else if (selectedPosition == "Bannerman")
                {
                    var allegiance = GameClient.Allegiance.AllegianceModel.Current.MyAllegiance.Bannermen;
                    if (allegiance != null && allegiance.Vassals != null)
                    {
                        // Linear scan that passes as soon as any vassal's PlayerID equals the
                        // selected player's.
                        foreach (var vassal in allegiance.Vassals)
                        {
                            if (playerModel.SelectedPlayer.PlayerId == vassal.PlayerID)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception in the lookups, such as a null MyAllegiance, becomes false.
                return false;
            }
            // Reached for an unknown position or for a Bannerman check with no matching vassal.
            return false;
        }
    }
}
