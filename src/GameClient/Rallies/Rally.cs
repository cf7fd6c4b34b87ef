/*
 * Holds the client-side state of one rally: its owner march, the participating marches, running
 * totals and the UI commands offered on it. UpdateWithMarchResponse reconciles Marches against a
 * server GetMarchResponse. It creates the owner march on first sight, adds unseen marches through
 * AddMarch and drops missing ones through RemoveMarch, then refreshes every march's interaction
 * flags and the totals. AddMarch and RemoveMarch keep MarchCount, AmIParticipating and MyMarch in
 * step with the local player's march. Commands either open panels through PanelViewService or call
 * IMarchService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Collections;
using Turbine.ComponentModel;
using UnityEngine;
using GameShared;
using GameShared.Map;
using GameShared.Player;
using MarchServiceClient;
using GameClient.Map;
using Turbine;
using Turbine.Threading.Deferrable;

namespace GameClient.Rallies
{
  public class Rally : NotificationObject
  {
    /// <summary>
    /// Assigning true when the value was false asks the RallyModel service to refresh this rally if
    /// it is shown; assigning false or the current value does nothing more. Because dirty starts
    /// true, a new rally must be cleared once before marking it dirty has any effect.
    /// </summary>
    public bool Dirty
    {
      get
      {
        return dirty;
      }
      set
      {
        if(dirty == value)
        {
          return;
        }

        dirty = value;
        if(dirty)
        {
          Turbine.ServiceProvider.Current.GetRequiredService<RallyModel>().UpdateIfVisible(this);
        }
      }
    }
    bool dirty = true;

    /// <summary>
    /// Raised from UpdateWithMarchResponse each time the owner march is created or given newer
    /// server data.
    /// </summary>
    public event Action<Rally> OwnerMarchChanged = null;
    const string rallyIcon = "icon_rally.png";

    void Init()
    {
    }

    /// <summary>
    /// Setting this also recomputes IsMyRally by comparing the owner march's ownerId with the local
    /// player's id, so the value must be non-null.
    /// </summary>
    public RallyMarch OwnerMarch
    {
      get { return ownerMarch; }
      set
      {
        SetProperty(ref ownerMarch, value, "OwnerMarch");
        IsMyRally = (OwnerMarch.March.ownerId == PlayerModel.Current.MyPlayer.PlayerId);
      }
    }
    RallyMarch ownerMarch;

    public NotifyList<RallyMarch> Marches
    {
      get { return marches; }
      set { SetProperty(ref marches, value, "Marches"); }
    }
    NotifyList<RallyMarch> marches = new NotifyList<RallyMarch>();

    /// <summary>
    /// Kept separately from Marches.Count: AddMarch, RemoveMarch and the owner branch of
    /// UpdateWithMarchResponse each adjust it by one.
    /// </summary>
    public int MarchCount
    {
      get { return marchCount; }
      set { SetProperty(ref marchCount, value, "MarchCount"); }
    }
    int marchCount = 0;

    public long TotalTroopCount
    {
      get { return totalTroopCount; }
      set { SetProperty(ref totalTroopCount, value, "TotalTroopCount"); }
    }
    long totalTroopCount = 0;

    public double TotalTroopPower
    {
      get { return totalTroopPower; }
      set { SetProperty(ref totalTroopPower, value, "TotalTroopPower"); }
    }
    double totalTroopPower = 0;

    /// <summary>
    /// Identifies the rally by its owner march id; -1 until the constructor sets it, and used as
    /// the target of the recall and kick calls.
    /// </summary>
    public long OwnerMarchID
    {
      get { return ownerMarchID; }
      set { SetProperty(ref ownerMarchID, value, "MarchID"); }
    }
    long ownerMarchID = -1;

    public bool IsMyRally
    {
      get { return isMyRally; }
      set { SetProperty(ref isMyRally, value, "IsMyRally"); }
    }
    bool isMyRally = false;

    public bool AmIParticipating
    {
      get { return amIParticipating; }
      set { SetProperty(ref amIParticipating, value, "AmIParticipating"); }
    }
    bool amIParticipating = false;

    public bool IsOwnerWaiting
    {
      get { return isOwnerWaiting; }
      set { SetProperty(ref isOwnerWaiting, value, "IsOwnerWaiting"); }
    }
    bool isOwnerWaiting = true;

    /// <summary>
    /// Set to the local player's march by AddMarch and cleared by RemoveMarch.
    /// </summary>
    public RallyMarch MyMarch
    {
      get { return myMarch; }
      set { SetProperty(ref myMarch, value, "MyMarch"); }
    }
    RallyMarch myMarch;

    public Rally(long id)
    {
      Init();
      OwnerMarchID = id;
    }

    /// <summary>
    /// The RallyMarch constructor sorts the loadout and computes that march's own totals before it
    /// is appended. If the local player owns the march, the rally is flagged as one they take part
    /// in, and the totals are then recomputed over all marches.
    /// </summary>
    public void AddMarch(MarchResponseObject marchObject, NotifyList<MarchLoadoutResponseObject> loadout, PlayerMetadata metadata)
    {
      RallyMarch march = new RallyMarch(marchObject, this, loadout, metadata);
      Marches.Add(march);
      ++MarchCount;

      if(marchObject.ownerId == PlayerModel.Current.MyPlayer.PlayerId)
      {
        AmIParticipating = true;
        MyMarch = march;
      }

      UpdateCountAndPower();
    }

    public void RemoveMarch(RallyMarch march)
    {
      // Remove returns false for a march not in the list, so an unknown or already removed march
      // changes no counters or flags.
      if(Marches.Remove(march))
      {
        --MarchCount;

        if(march.March.ownerId == PlayerModel.Current.MyPlayer.PlayerId)
        {
          AmIParticipating = false;
          MyMarch = null;
        }

        UpdateCountAndPower();
      }
    }

    /// <summary>
    /// Rebuilds the totals from zero rather than adjusting them, so the sums hold after any add,
    /// remove or refresh; marches with 100 and 250 troops leave TotalTroopCount at 350. Each
    /// intermediate sum raises a property change.
    /// </summary>
    public void UpdateCountAndPower()
    {
      TotalTroopCount = 0;
      TotalTroopPower = 0;

      foreach(var march in Marches)
      {
        TotalTroopCount += march.TotalTroopCount;
        TotalTroopPower += march.TotalTroopPower;
      }
    }

    public void UpdateTime()
    {
      OwnerMarch.March.UpdateTime();
    }

    ICommand cancelRallyCommand;
    /// <summary>
    /// Each command in this class is built on first access and cached in its field, so bindings
    /// always receive the same instance.
    /// </summary>
    public ICommand CancelRallyCommand
    {
      get
      {
        if(cancelRallyCommand == null)
        {
          cancelRallyCommand = new RelayCommand((arg) => CancelRallyConfirm());
        }
        return cancelRallyCommand;
      }
    }

    void CancelRallyConfirm()
    {
      string body = LocalizationService.Current.Get("RALLY_CANCEL_BODY");
      string header = LocalizationService.Current.Get("RALLY_CANCEL_HEADER");
      string confirmButton = LocalizationService.Current.Get("BUTTON_USE");
      // CancelRally runs only from the confirm callback; dismissing the dialog sends nothing.
      DialogUtils.ConfirmDialog(body, 
                                null,
                                null, 
                                header, 
                                confirmButton,
                                null,
                                null, 
                                () => { CancelRally(); }, 
                                null,
                                PanelType.ConfirmDialog);
    }

    void CancelRally()
    {
      // Sends a recall for OwnerMarchID and, once the request resolves, refreshes MyMarchesCache
      // so the local march list catches up.
      Turbine.ServiceProvider.Current.GetRequiredService<IMarchService>().RecallMarchDeferred(OwnerMarchID)
        .Then((response) =>
      {
        MyMarchesCache.Current.GetMyMarchesDeferred();
      });
    }

    ICommand recallRallyCommand;
    public ICommand RecallRallyCommand
    {
      get
      {
        if(recallRallyCommand == null)
        {
          recallRallyCommand = new RelayCommand((arg) => RecallRallyConfirm());
        }
        return recallRallyCommand;
      }
    }

    void RecallRallyConfirm()
    {
      PanelOptions opts = new PanelOptions();
      opts.panelType = PanelType.MarchRecallDialog;
      opts.ModelInitArg = OwnerMarch.March;
      PanelViewService.Current.PanelViewQueue.EnqueuePanel(opts);
    }

    ICommand leaveRallyCommand;
    public ICommand LeaveRallyCommand
    {
      get
      {
        if (leaveRallyCommand == null)
        {
          leaveRallyCommand = new RelayCommand((arg) => LeaveRally());
        }
        return leaveRallyCommand;
      }
    }

    void LeaveRally()
    {
      DialogUtils.CreateCookie("Coming Soon", "Leave rally is coming soon.", DialogUtils.CookieType.MED, rallyIcon);
    }

    ICommand viewDetailsCommand;
    public ICommand ViewDetailsCommand
    {
      get
      {
        if(viewDetailsCommand == null)
        {
          viewDetailsCommand = new RelayCommand((arg) => ViewDetails());
        }
        return viewDetailsCommand;
      }
    }

    void ViewDetails()
    {
      PanelOptions options = new PanelOptions();
      options.panelType = PanelType.RallyDetailDialog;
      options.ModelInitArg = this;
      PanelViewService.Current.PanelViewQueue.EnqueuePanel(options);
    }

    ICommand joinRallyCommand;
    public ICommand JoinRallyCommand
    {
      get
      {
        if(joinRallyCommand == null)
        {
          joinRallyCommand = new RelayCommand((arg) => JoinRally());
        }
        return joinRallyCommand;
      }
    }

    void JoinRally()
    {
      // A full rally stops here with a notice; with 5 of 5 slots used, RALLY_FULL is shown and no
      // panel opens.
      if(OwnerMarch.March.RallySlotsUsed >= OwnerMarch.March.RallySlotsMax)
      {
        DialogUtils.CreateCookie(
          LocalizationService.Current.Get("RALLY_FULL"),
          LocalizationService.Current.Get("RALLY_FULL_DESC"),
          DialogUtils.CookieType.MED, rallyIcon);
        return;
      }

      PanelOptions opts = new PanelOptions();
      opts.panelType = PanelType.ArmyBuilder;

      // The army builder is pointed at the centre of the owner march's origin, with a
      // JoinRallyRequest carrying the owner march id and the local player id.
      MapSelectionData selectionData    = new MapSelectionData();
      selectionData.SetSelectedMapCoord(OwnerMarch.March.Origin.Center, null);

      opts.ModelInitArg = new ArmyBuilderPanelView.ArmyBuilderInitializationData(
        new JoinRallyRequest(OwnerMarch.March.id, null, PlayerModel.Current.MyPlayer.PlayerId, 0),
        selectionData
      );

      PanelViewService.Current.PanelViewStack.PushPanelDeferred(opts);
      PanelViewService.Current.PanelViewQueue.ClosePanel();
    }

    ICommand goToOriginCommand;
    public ICommand GoToOriginCommand
    {
      get
      {
        if(goToOriginCommand == null)
        {
          goToOriginCommand = new RelayCommand((arg) => GoTo(OwnerMarch.March.Origin));
        }
        return goToOriginCommand;
      }
    }

    ICommand goToDestinationCommand;
    public ICommand GoToDestinationCommand
    {
      get
      {
        if(goToDestinationCommand == null)
        {
          goToDestinationCommand = new RelayCommand((arg) => GoTo(OwnerMarch.March.destination));
        }
        return goToDestinationCommand;
      }
    }

    /// <summary>
    /// Inside the combat map the camera pans to the centre of the target. From anywhere else the
    /// scene switches to the combat map at the centre of the target.
    /// </summary>
    void GoTo(MapRect target)
    {
      if(GameModeManager.Current.CurrentMode == eGameMode.CombatMap)
      {
        var combatCamera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);
        MapCoord pos = target.Center;
        // Map coordinates lie on the ground plane: map x becomes world x, map y becomes world z,
        // and height is 0.
        Vector3 targetPosition = new Vector3(pos.x, 0, pos.y);
        combatCamera.TranslationControl.MoveTo(targetPosition);
      }
      else
      {
        SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap, target);
      }

      PanelViewService.Current.PanelViewStack.ClearPanels();
    }

    public void UpdateWithMarchResponse(GetMarchResponse response)
    {
      // tmpList starts as a copy of every current march; each march the response still contains is
      // struck from it, and whatever remains is removed afterwards, so Marches ends up matching
      // the response.
      List<RallyMarch> tmpList = Marches.ToList();
      foreach(var march in response.marches)
      {
        // Both lookups index by ownerId and expect the response to hold loadout and metadata for
        // every march owner.
        var troopLoadout = response.troopLoadout[march.ownerId];
        var playerMetadata = response.metadata.Owners[march.ownerId];

        if(march.IsRallyOwner)
        {
          if(OwnerMarch == null)
          {
            // The owner march is added straight to Marches, bypassing AddMarch, so MyMarch is not
            // updated for it; MarchCount counts it here.
            OwnerMarch = new RallyMarch(march, this, troopLoadout, playerMetadata);
            Marches.Add(OwnerMarch);
            ++MarchCount;

            if(OwnerMarchChanged != null)
            {
              OwnerMarchChanged(this);
            }
          }
          else
          {
            // An existing owner march only receives the new server object; its loadout, metadata
            // and totals stay as first built.
            OwnerMarch.March = march;
            tmpList.Remove(OwnerMarch);

            if(OwnerMarchChanged != null)
            {
              OwnerMarchChanged(this);
            }
          }
        }
        else
        {
          bool found = false;
          // Non-owner marches are matched by march id; a match is kept as it is, without taking
          // the new server data.
          foreach(var myMarch in marches)
          {
            if(myMarch.March.id == march.id)
            {
              found = true;
              tmpList.Remove(myMarch);
              break;
            }
          }

          if(!found)
          {
            AddMarch(march, troopLoadout, playerMetadata);
          }
        }
      }

      foreach(var march in tmpList)
      {
        RemoveMarch(march);
      }

      // Flags are recomputed for every march once the list is final, since a RallyMarch
      // constructor may have run while the owner march was unset or held older state.
      foreach(var march in Marches)
      {
        march.UpdateInteractions();
      }

      // A newly created owner march only enters the totals through a recompute, and this final
      // pass makes sure one happens.
      UpdateCountAndPower();
    }
  }
}
