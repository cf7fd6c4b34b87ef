/*
 * Supplies the texts for the dialog shown after a support ticket is sent. The panel system calls
 * Initialize with the ticket reference code. A null or empty code fills in an error body, while
 * any other code is appended to the success text. Both cases use the same header and confirm
 * labels. ConfirmDialogCommand is created on first access and runs CloseDialog when executed.
 */
using Turbine.ComponentModel;
using UnityEngine;
using GameShared;
using Turbine.Logging;
using Turbine;
using GameClient;

internal class SupportTicketConfirmationModel : NotificationObject, IInitializable
{
	private string bodyText;

	private string confirmText;
	private string headerText;

	/// <summary>
	/// Empty by default; Initialize never sets it, so the cancel label stays empty unless something
	/// assigns CancelText.
	/// </summary>
	protected string cancelText = string.Empty;

	private ICommand confirmDialogCommand;

	#region Properties
	public string BodyText
	{
		get
		{
			return this.bodyText;
		}
		set
		{
			this.SetProperty( ref this.bodyText, value, "BodyText" );
		}
	}

	public virtual string CancelText
	{
		get
		{
			return this.cancelText;
		}
		set
		{
			this.SetProperty( ref this.cancelText, value, "CancelText" );
		}

	}

	public string ConfirmText
	{
		get
		{
			return this.confirmText;
		}
		set
		{
			this.SetProperty( ref this.confirmText, value, "ConfirmText" );
		}
	}

	public string HeaderText
	{
		get
		{
			return this.headerText;
		}
		set
		{
			this.SetProperty( ref this.headerText, value, "HeaderText" );
		}
	}

	public ICommand ConfirmDialogCommand
	{
		get
		{
			if( this.confirmDialogCommand == null )
			{
				this.confirmDialogCommand = new RelayCommand( arg => 
				{
					CloseDialog();
				} );
			}
			return this.confirmDialogCommand;
		}
	}
	#endregion

	#region Public Methods
	public void Initialize( object arg, object panelType )
	{
		string code = (string)arg;

		// An empty code is how SupportServicePanel reports a failed submission.
		if( code == null || code == string.Empty )
		{
			this.BodyText = LocalizationService.Current.Get( "ERROR_TICKET" );
			this.ConfirmText = LocalizationService.Current.Get( "SUPPORT_CLOSE_2" );
			this.HeaderText = LocalizationService.Current.Get( "VERIFICATION" );
		}
		else
		{
			this.BodyText = LocalizationService.Current.Get( "TICKET_SUCCESS" ) + code;
			this.ConfirmText = LocalizationService.Current.Get( "SUPPORT_CLOSE_2" );
			this.HeaderText = LocalizationService.Current.Get( "VERIFICATION" );
		}
	}

	public void CloseDialog()
	{
	}
	#endregion
}
