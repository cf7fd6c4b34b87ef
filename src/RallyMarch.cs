/*
 * Represents one march inside a rally for the UI, wrapping the server march with its player
 * metadata and troop loadout. The constructor orders the loadout by healing priority, sums troop
 * count and power, and decides whether the local player owns the march. CanKick and
 * CanParticipantRecall derive from this march and the owning Rally's owner march;
 * UpdateInteractions recomputes them whenever OwningRally or IsMyMarch is set and when Rally
 * finishes a sync.
 */
using Turbine.Collections;
using Turbine.ComponentModel;
using UnityEngine;
using GameShared;
using GameShared.Map;
using MarchServiceClient;
using GameShared.Player;
using GameClient;
using GameClient.Map;
using Turbine;

public class RallyMarch : NotificationObject
{
  GameClient.Rallies.Rally owningRally = null;
  public GameClient.Rallies.Rally OwningRally
  {
    get { return owningRally; }
    set
    {
      SetProperty(ref owningRally, value, "OwningRally");
      UpdateInteractions();
    }
  }

  bool isMyMarch;
  public bool IsMyMarch
  {
    get { return isMyMarch; }
    set
    {
      SetProperty(ref isMyMarch, value, "IsMyMarch");
      UpdateInteractions();
    }
  }

  bool canKick;
  public bool CanKick
  {
    get { return canKick; }
    set { SetProperty(ref canKick, value, "CanKick"); }
  }

  bool canParticipantRecall;
  public bool CanParticipantRecall
  {
    get { return canParticipantRecall; }
    set { SetProperty(ref canParticipantRecall, value, "CanParticipantRecall"); }
  }

  MarchResponseObject march;
  public MarchResponseObject March
  {
    get { return march; }
    set
    {
      // Compared by reference: MarchResponseObject.Equals leaves out the slot fields, so a refreshed
      // march must be stored even when it compares equal.
      if(ReferenceEquals(march, value)) return;
      RaisePropertyChanging("March");
      march = value;
      RaisePropertyChanged("March");
    }
  }

  PlayerMetadata metadata;
  public PlayerMetadata Metadata
  {
    get { return metadata; }
    set
    {
      SetProperty(ref metadata, value, "Metadata");
    }
  }

  NotifyList<MarchLoadoutResponseObject> troopList;
  public NotifyList<MarchLoadoutResponseObject> TroopList
  {
    get { return troopList; }
    set
    {
      SetProperty(ref troopList, value, "TroopList");
    }
  }

  public RallyMarch(MarchResponseObject marchObject, GameClient.Rallies.Rally rally, NotifyList<MarchLoadoutResponseObject> loadout, PlayerMetadata playerMetadata)
  {
    March = marchObject;
    // OwningRally is set before IsMyMarch, so the flags computed here see IsMyMarch false; the
    // IsMyMarch assignment at the end recomputes them with the real value.
    OwningRally = rally;

    TroopList = new NotifyList<MarchLoadoutResponseObject>();
    // Insertion by descending HealingPriority: each entry goes before the first one with a
    // strictly lower priority, so ties keep arrival order. For priorities A=2, B=5, C=2 the list
    // becomes B, A, C.
    foreach(var troopLoadoutObject in loadout)
    {
      bool added = false;
      for(int i = 0; i < TroopList.Count; i++)
      {
        if(troopLoadoutObject.TroopData.HealingPriority > TroopList[i].TroopData.HealingPriority)
        {
          added = true;
          TroopList.Insert(i, troopLoadoutObject);
          break;
        }
      }

      if(!added)
      {
        TroopList.Add(troopLoadoutObject);
      }
    }

    // Power is per-troop power times quantity: 10 troops of power 3 and 5 of power 4 give
    // TotalTroopCount 15 and TotalTroopPower 50.
    foreach(var loadoutObject in TroopList)
    {
      TotalTroopCount += loadoutObject.Quantity;
      TotalTroopPower += loadoutObject.TroopData.Power * loadoutObject.Quantity;
    }

    Metadata = playerMetadata;

    IsMyMarch = (March.ownerId == PlayerModel.Current.MyPlayer.PlayerId);
  }

  public void UpdateInteractions()
  {
    UpdateCanKick();
    UpdateCanParticipantRecall();
  }

  /// <summary>
  /// Kicking is offered only on another player's march, in a rally the local player owns, while the
  /// owner march is in RALLY_WAIT.
  /// </summary>
  void UpdateCanKick()
  {
    if(OwningRally == null || OwningRally.OwnerMarch == null)
    {
      CanKick = false;
      return;
    }

    CanKick = (!IsMyMarch && OwningRally.IsMyRally == true && OwningRally.OwnerMarch.March.state == "RALLY_WAIT");
  }
  
  /// <summary>
  /// Recall is offered only on the local player's own march in someone else's rally, while this
  /// march is MARCHING and the owner march is still RALLY_WAIT.
  /// </summary>
  public void UpdateCanParticipantRecall()
  {
    if(OwningRally == null || OwningRally.OwnerMarch == null)
    {
      CanParticipantRecall = false;
      return;
    }

    CanParticipantRecall = (IsMyMarch && OwningRally.IsMyRally == false && March.state == "MARCHING" && OwningRally.OwnerMarch.March.state == "RALLY_WAIT");
  }

  ICommand kickRallyMemberCommand;
  public ICommand KickRallyMemberCommand
  {
    get
    {
      if (kickRallyMemberCommand == null)
      {
        kickRallyMemberCommand = new RelayCommand((arg) => KickRallyMember());
      }
      return kickRallyMemberCommand;
    }
  }

  void KickRallyMember()
  {
    // Sends the kick for this march's id under the rally's owner march id; nothing in this class
    // updates the rally afterwards.
    Turbine.ServiceProvider.Current.GetRequiredService<IMarchService>().KickRallyMemberDeferred(OwningRally.OwnerMarchID, march.id);
  }

  public long TotalTroopCount
  {
    get { return totalTroopCount; }
    set { SetProperty(ref totalTroopCount, value, "TotalTroopCount"); }
  }
  long totalTroopCount;

  public double TotalTroopPower
  {
    get { return totalTroopPower; }
    set { SetProperty(ref totalTroopPower, value, "TotalTroopPower"); }
  }
  double totalTroopPower;

  ICommand recallCommand;
  public ICommand RecallCommand
  {
    get
    {
      if(recallCommand == null)
      {
        recallCommand = new RelayCommand((arg) => OpenRecall());
      }
      return recallCommand;
    }
  }

  void OpenRecall()
  {
    PanelOptions opts = new PanelOptions();
    opts.panelType = PanelType.MarchRecallDialog;
    opts.ModelInitArg = March;
    PanelViewService.Current.PanelViewQueue.EnqueuePanel(opts);
  }
}
