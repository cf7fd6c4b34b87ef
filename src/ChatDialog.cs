/*
 * Shows one chat message and offers three promise-based commands for it: report, offer vassalage,
 * or offer liege status. Each command is created lazily, and whether it can run depends on the
 * message's sender compared with the local player and the local allegiance. Initialize stores the
 * panel argument as MessageData, and every MessageData change re-evaluates all three commands.
 * Running a command closes the current queued panel, then either asks the offer model for an
 * invite or pushes the support service panel.
 */
using GameClient;
using System;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using UnityEngine;
using Allegiance = GameClient.Allegiance;

public class ChatDialog : PanelView, GameShared.IInitializable 
{
	private ChatMessage messageData;
	private ICommand reportCommand;
	private ICommand createVassalOfferCommand;
	private ICommand createLiegeOfferCommand;

	public ChatDialog()
	{

	}

	public ChatMessage MessageData 
	{
		get { return messageData; }
		set 
		{
			// The field is stored before the SafeUpdate calls because each can-execute check reads
			// the sender from it; reading the command properties also creates any command not yet
			// built.
			this.SetProperty(ref messageData,value,"MessageData"); 
			ReportCommand.SafeUpdate ();
			CreateVassalOfferCommand.SafeUpdate ();
			CreateLiegeOfferCommand.SafeUpdate ();
		}
	}

	public void Initialize(object arg, object panelType)
	{ 
		// A direct cast, so an argument that is not a ChatMessage throws InvalidCastException.
		this.MessageData = (ChatMessage)arg;
	}

	public ICommand ReportCommand
	{
		get
		{
			if(reportCommand == null)
			{
				// Built once and cached; its can-execute result is only refreshed through
				// SafeUpdate in the MessageData setter.
				reportCommand = new PromiseCommand(
					arg => ReportUI(),
					arg => CanReport());
			}
			return reportCommand;
		}
	}

	public ICommand CreateVassalOfferCommand
	{
		get
		{
			if(createVassalOfferCommand == null)
			{
				createVassalOfferCommand = new PromiseCommand(
					arg => CreateVassalOffer(arg as Guid?),
					arg => CanCreateVassalOffer());
			}
			return createVassalOfferCommand;
		}
	}
	
	public ICommand CreateLiegeOfferCommand
	{
		get
		{
			if(createLiegeOfferCommand == null)
			{
				createLiegeOfferCommand = new PromiseCommand(
					arg => CreateLiegeOffer(arg as Guid?),
					arg => CanCreateLiegeOffer());
			}
			return createLiegeOfferCommand;
		}
	}

	private IPromise CreateLiegeOffer(Guid? id)
	{
		// The queued panel is closed first; the invite's promise is what the command returns.
		PanelViewService.Current.PanelViewQueue.ClosePanel();
		return Turbine.ServiceProvider.Current.GetRequiredService<Allegiance.OfferModel>().InviteLiege(id);
	}
	
	private bool CanCreateLiegeOffer()
	{
		if(Allegiance.AllegianceModel.Current.MyAllegiance.Bannermen != null)
		{
			foreach(Allegiance.AllegiancePlayer player in Allegiance.AllegianceModel.Current.MyAllegiance.Bannermen.Vassals)
			{
				if(messageData.Sender == player.PlayerID)
				{
					return false;
				}
			}
		}
		return this.MessageData.Sender != PlayerModel.Current.MyPlayer.PlayerId && Allegiance.AllegianceModel.Current.MyAllegiance.LiegeID == System.Guid.Empty;
	}
	
	private IPromise CreateVassalOffer(Guid? id)
	{
		PanelViewService.Current.PanelViewQueue.ClosePanel();
		return Turbine.ServiceProvider.Current.GetRequiredService<Allegiance.OfferModel>().InviteVassal(id);
	}	
	
	private bool CanCreateVassalOffer()
	{
		//CAN'T ASK VASSAL, IF MESSAGING WITH VASSAL
		if(Allegiance.AllegianceModel.Current.MyAllegiance.Bannermen != null)
		{
			foreach(Allegiance.AllegiancePlayer player in Allegiance.AllegianceModel.Current.MyAllegiance.Bannermen.Vassals)
			{
				if(messageData.Sender == player.PlayerID)
				{
					return false;
				}
			}
		}
		return this.MessageData.Sender != PlayerModel.Current.MyPlayer.PlayerId 
			&& Allegiance.AllegianceModel.Current.MyAllegiance.LiegeID != MessageData.Sender;
	}

	public IPromise ReportUI()
	{
		PanelViewService service = Turbine.ServiceProvider.Current.GetRequiredService<PanelViewService>();
		service.PanelViewQueue.ClosePanel();
		return service.PanelViewStack.PushPanelDeferred(new PanelOptions() {panelType = PanelType.SupportServicePanel}).ToTypeless();
	}

	private bool CanReport()
	{
		// Only other players' messages can be reported.
		return this.MessageData.Sender != PlayerModel.Current.MyPlayer.PlayerId;
	}
}
