/*
 * Runs menu panel transitions as promise chains, showing one panel and hiding another in an order
 * chosen by the options. TransitionPanel blocks UI input, picks ShowThenHide, HideThenShow or
 * ShowWithoutHide from options.transitionType, and unblocks input once the chosen chain succeeds
 * or fails. HidePanel and ShowPanel wrap a panel's Will, animate and Did callbacks in a Deferred
 * that succeeds only when the animation's completion callback runs. InitPanelBindings attaches or
 * reuses a Bindings component and initializes its data context.
 */
using System;
using GameShared;
using UnityEngine;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Bindings;

namespace GameClient
{
	public abstract class PanelViewMenuBase : PanelView
	{
		protected PanelViewMenuBase ()
		{
		}

		protected PanelViewService PanelService
		{
			get { return ServiceProvider.Current.GetService<PanelViewService>(); }
		}

		/// <summary>
		/// Resolves at once when the panel is null or already hidden. Otherwise the promise stays
		/// pending until Hide's completion callback has run DidHide, so anything chained on it sees
		/// the panel fully hidden.
		/// </summary>
		protected virtual IPromise HidePanel(PanelView hidePanel, PanelOptions options)
		{
			if(hidePanel != null && hidePanel.IsShowing)
			{
				Deferred panelHidePromise = new Deferred();

				hidePanel.WillHide();
				hidePanel.Hide(options.animateHide, delegate(){
					hidePanel.DidHide();
					panelHidePromise.Succeed();
				});
				
				return panelHidePromise.Promise;
			}

			return Promise.FromSuccess();
		}

		protected virtual IPromise ShowPanel(PanelView showPanel, PanelOptions options)
		{
			if(showPanel != null)
			{
				// Options are stored even when the panel is already showing, so a repeat show
				// updates the panel's options without replaying WillShow, Show and DidShow.
				showPanel.InstancePanelOptions = options;

				if(!showPanel.IsShowing)
				{
					Deferred panelShowPromise = new Deferred();
					showPanel.WillShow();
					showPanel.Show(options.animateShow, delegate(){
						showPanel.DidShow();
						panelShowPromise.Succeed();
					});

					return panelShowPromise.Promise;
				}
			}

			return Promise.FromSuccess();
		}

		protected IPromise TransitionPanel(PanelView hidePanel, PanelView showPanel, PanelOptions options)
		{
			// Input stays blocked from Block until the chosen chain settles. Unblock runs on both
			// success and failure, and the Catch rethrows so the caller's own failure handlers
			// still run.
			IPromise TransitionPromise = null;

			// block input during panel transitions
			UIEventManager.Block(this);

            switch (options.transitionType)
            {
                case PanelOptions.PanelTransitionType.ShowThenHide:
                    TransitionPromise = ShowThenHidePanel(hidePanel, showPanel, options);
                    break;

                case PanelOptions.PanelTransitionType.HideThenShow:
                    TransitionPromise = HideThenShowPanel(hidePanel, showPanel, options);
                    break;

                case PanelOptions.PanelTransitionType.ShowWithoutHide:
                    TransitionPromise = ShowWithoutHidePanel(hidePanel, showPanel, options);
                    break;

                default:
                    throw new Exception("Panel transition type not implemented");    
            }
            
			return TransitionPromise.Then(delegate()
			{
				UIEventManager.Unblock(this);
			}).Catch(delegate(Exception exception) 
			{
				UIEventManager.Unblock(this);
				throw exception;	// rethrow so caller still gets exception as well
			});
		}

		/// <summary>
		/// The new panel is shown before the old one is hidden, so both are up for a moment.
		/// Passing the same panel as both would end with it hidden, which is why that case is
		/// logged.
		/// </summary>
		private IPromise ShowThenHidePanel(PanelView hidePanel, PanelView showPanel, PanelOptions options)
		{					
			if (hidePanel == showPanel) 
			{
				LogManager.GetLogger<PanelViewMenuBase>().Error("Hide panel is the same as show panel. Transition will show but then hide the same panel!");
			}

			return ShowPanel(showPanel, options).ThenWaitFor(delegate()
			{				
				return HidePanel(hidePanel, options).ThenWaitFor(delegate()
				{					
					return Promise.FromSuccess();
				});
			});
		}

		/// <summary>
		/// The old panel's hide finishes completely before the new panel's show starts.
		/// </summary>
		private IPromise HideThenShowPanel(PanelView hidePanel, PanelView showPanel, PanelOptions options) 
		{	
			return HidePanel(hidePanel, options).ThenWaitFor(delegate()
			{				
				return ShowPanel(showPanel, options).ThenWaitFor(delegate()
				{					
					return Promise.FromSuccess();
				});
			});
		}

		/// <summary>
		/// hidePanel is ignored, so the previous panel stays showing beneath the new one.
		/// </summary>
		private IPromise ShowWithoutHidePanel(PanelView hidePanel, PanelView showPanel, PanelOptions options) 
		{
			return ShowPanel(showPanel, options).ThenWaitFor(delegate()
			{				
				return Promise.FromSuccess();
			});
		}

		/// <summary>
		/// With a DataContext in options, a Bindings component is added if missing and given that
		/// context. Without one, only an existing component is used, and a panel with no Bindings
		/// is left untouched. A context that implements IInitializable then receives ModelInitArg
		/// and panelType after Initialize.
		/// </summary>
		protected void InitPanelBindings (PanelView panel, PanelOptions options)
		{
			Bindings bindings;

			if (options.DataContext != null) 
			{
				bindings = panel.gameObject.GetOrAddComponent<Bindings>();
				bindings.DataContext = options.DataContext;
			} 
			else 
			{
				bindings = panel.gameObject.GetComponent<Bindings>();
			}

			if(null == bindings)
			{
				return;
			}

			bindings.Initialize();

			if(bindings.DataContext is GameShared.IInitializable)
				((IInitializable)bindings.DataContext).Initialize(options.ModelInitArg, options.panelType);
		}
	}
}
