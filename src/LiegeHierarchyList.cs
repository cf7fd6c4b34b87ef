/*
 * Builds the chain of lieges above CurrentAllegiance as a tree for binding. Refresh walks upward
 * one liege at a time, and each step waits on a deferred bannermen lookup. Each new liege becomes
 * the parent of the previous root, so the topmost liege ends as the single root with the rest
 * nested below it. AllegianceHierarchyNode holds one player's name, a title filled in later from
 * allegiance seats, and whether that player is your liege.
 */
using GameClient;
using GameClient.Allegiance;
using System;
using System.Collections.Generic;
using Turbine.Unity;
using Turbine.ComponentModel;
using Turbine.Collections;
using Turbine.Threading.Deferrable;
using Turbine;

public class LiegeHierarchyList : NotificationMonoBehaviour
{
  public class AllegianceHierarchyNode : AbstractHierarchyNode
  {
    private string playerName;
    private string playerTitle;
    private bool hasParent;
    private bool isYourLiege;
    private AllegianceSlot liegeSlot;

    /// <summary>
    /// PlayerTitle starts empty and is set only when the seats lookup resolves and the player owns
    /// a title. If the player is your liege, the first liege slot of your bannermen is attached.
    /// </summary>
    public AllegianceHierarchyNode(AllegiancePlayer player, LiegeHierarchyList.AllegianceHierarchyNode parent)
      : base(parent)
    {
      this.PlayerName = player.PlayerName;
      this.PlayerTitle = string.Empty;
      this.HasParent = parent == null;
      this.IsYourLiege = player.PlayerID == AllegianceModel.Current.MyAllegiance.LiegeID;
      if (this.IsYourLiege)
        this.LiegeSlot = AllegianceModel.Current.MyAllegiance.Bannermen.LiegeSlots[0];
      AllegianceModel.Current.MyAllegiance.GetSeatsDeferred().Then(new Action<AllegianceSeats>(delegate(AllegianceSeats seats)
      {
        GameShared.DataID titleOwnedByPlayer = seats.GetTitleOwnedByPlayer(player.PlayerID);
        if (titleOwnedByPlayer == GameShared.DataID.Invalid)
          return;
        GameShared.TitleMetadata titleMetadata = GameShared.StaticDataProvider.Get<GameShared.TitleMetadataTable>().Get((long) titleOwnedByPlayer);
        // The title text is the localized female or male name, chosen by the player's avatar.
        this.PlayerTitle = !player.PlayerAvatar.UsesFemaleTitles ? LocalizationService.Current.Get(titleMetadata.FriendlyMaleName, true) : LocalizationService.Current.Get(titleMetadata.FriendlyFemaleName, true);
      }));
    }

    public string PlayerName
    {
      get
      {
        return this.playerName;
      }
      set
      {
        this.SetProperty<string>(ref this.playerName, value, "PlayerName");
      }
    }

    public string PlayerTitle
    {
      get
      {
        return this.playerTitle;
      }
      set
      {
        this.SetProperty<string>(ref this.playerTitle, value, "PlayerTitle");
      }
    }

    public bool HasParent
    {
      get
      {
        return this.hasParent;
      }
      set
      {
        this.SetProperty<bool>(ref this.hasParent, value, "HasParent");
      }
    }

    public bool IsYourLiege
    {
      get
      {
        return this.isYourLiege;
      }
      set
      {
        this.SetProperty<bool>(ref this.isYourLiege, value, "IsYourLiege");
      }
    }

    public AllegianceSlot LiegeSlot
    {
      get
      {
        return this.liegeSlot;
      }
      set
      {
        this.SetProperty<AllegianceSlot>(ref this.liegeSlot, value, "LiegeSlot");
      }
    }

    /// <summary>
    /// Children are added only here, because PopulateChildren and ClearChildren add nothing;
    /// parentNode must not be null, since its Children list is used.
    /// </summary>
    public void SetParent(LiegeHierarchyList.AllegianceHierarchyNode parentNode)
    {
      this.Parent = parentNode;
      this.HasParent = true;
      parentNode.Children.Add(this);
      parentNode.HasParent = false;
    }

    protected override void PopulateChildren()
    {
    }

    protected override void ClearChildren()
    {
    }
  }

  private AllegiancePlayer currentAllegiance;
  private NotifyList<LiegeHierarchyList.AllegianceHierarchyNode> rootElements;
  private int elementCount;

  public AllegiancePlayer CurrentAllegiance
  {
    get
    {
      return this.currentAllegiance;
    }
    private set
    {
      // When SetProperty reports no change, the tree is not rebuilt.
      if (!this.SetProperty<AllegiancePlayer>(ref this.currentAllegiance, value, "CurrentAllegiance"))
        return;
      this.Refresh();
    }
  }

  public NotifyList<LiegeHierarchyList.AllegianceHierarchyNode> RootElements
  {
    get
    {
      return this.rootElements;
    }
    set
    {
      this.SetProperty<NotifyList<LiegeHierarchyList.AllegianceHierarchyNode>>(ref this.rootElements, value, "RootElements");
    }
  }

  public int ElementCount
  {
    get
    {
      return this.elementCount;
    }
    set
    {
      this.SetProperty<int>(ref this.elementCount, value, "ElementCount");
    }
  }

  private void Refresh()
  {
    List<LiegeHierarchyList.AllegianceHierarchyNode> nodeList = new List<LiegeHierarchyList.AllegianceHierarchyNode>();
    // nodeList is shared by every recursive step and read in the callback, which runs once after
    // the top of the chain is reached, so RootElements is replaced only with the finished tree.
    this.GenerateListOfElements(this.CurrentAllegiance, nodeList, () =>
    {
      this.ElementCount = nodeList.Count;
      this.RootElements = new NotifyList<LiegeHierarchyList.AllegianceHierarchyNode>(nodeList);
    });
  }

  private void GenerateListOfElements(AllegiancePlayer liege, List<LiegeHierarchyList.AllegianceHierarchyNode> nodeList, Action callback)
  {
    Turbine.Guard.State.IsNotNull(callback, "GenerateListOfElements Requires a Callback parameter");
    // A null liege ends the walk at once; for a null CurrentAllegiance the callback gives
    // ElementCount 0 and an empty list.
    if (liege == null)
    {
      callback();
      return;
    }
    LiegeHierarchyList.AllegianceHierarchyNode liegeNode = new LiegeHierarchyList.AllegianceHierarchyNode(liege, null);
    // Trace: player P has liege L, and L has no liege. The first call puts P in the list. The
    // second call creates L, moves P under L and leaves the list as just L, so nodeList holds at
    // most one node.
    if (nodeList.Count > 0)
    {
      LiegeHierarchyList.AllegianceHierarchyNode previousRoot = nodeList[0];
      previousRoot.SetParent(liegeNode);
      nodeList.Remove(previousRoot);
    }
    nodeList.Add(liegeNode);
    // The walk stops when this player's LiegeID is empty or the bannermen lookup returns no liege;
    // otherwise it recurses on that liege.
    if (liege.LiegeID.Equals(Guid.Empty))
      callback();
    else
      liege.GetBannermenDeferred().Then(bannermen =>
      {
        if (bannermen.Liege != null)
          this.GenerateListOfElements(bannermen.Liege, nodeList, callback);
        else
          callback();
      });
  }
}
