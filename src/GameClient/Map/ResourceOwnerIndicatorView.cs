/*
 * Computes the local player's alignment to an ownable map node for a resource owner indicator. Two
 * lazily created bindings copy the node's Owner and AllegianceId into OwnerID and AllegianceID,
 * and each setter recomputes Owner through the allegiance model. When the map object changes, both
 * bindings are pointed at the new node. With no node, they are detached and the ids reset to
 * empty. A node that is not ownable detaches the binding and then raises an exception.
 */
using System;
using GameShared;
using GameShared.Map;
using GameShared.Player;
using GameClient.Allegiance;
using Turbine;
using Turbine.Bindings;
using UnityEngine;


namespace GameClient.Map
{
	public class ResourceOwnerIndicatorView : IndicatorView<ResourceOwnerIndicatorAttachmentPoint>
	{
		public static readonly IBindingTarget OwnerIDProperty = PropertyBindingTarget.Register<ResourceOwnerIndicatorView>("OwnerID");
		public static readonly IBindingTarget AllegianceIDProperty = PropertyBindingTarget.Register<ResourceOwnerIndicatorView>("AllegianceID"); 
		/// <summary>
		/// Static, so every instance returns Neutral once the application starts quitting instead
		/// of querying services during shutdown.
		/// </summary>
		static bool quitting = false;
		
		BindingsCollection ownerBindings;
		Guid ownerID;
		Guid allegianceID;
		AlignmentToPlayer owner;
		
		public ResourceOwnerIndicatorView()
		{
			
		}
		
		BindingsCollection OwnerBindings
		{
			get
			{
				// Created on first use with a null source; UpdateOwnerID and UpdateAllegianceID
				// set the node as source later.
				if (null == ownerBindings)
				{
					ownerBindings = new BindingsCollection(this);
					ownerBindings.SetBinding(OwnerIDProperty, Binding.Create(source: null, path: "Owner"));
					ownerBindings.SetBinding(AllegianceIDProperty, Binding.Create(source: null, path: "AllegianceId"));
				}
				
				return ownerBindings;
			}
		}
		
		public Guid OwnerID
		{
			get
			{
				return ownerID;
			}
			set
			{
				this.SetProperty(ref ownerID, value);
				
				// Both id setters recompute the alignment, so it is evaluated once per id change
				// using whatever the other id currently holds.
				Owner = GetOwnerState();
			}
		}

		public Guid AllegianceID
		{
			get
			{
				return allegianceID;
			}
			set
			{
				this.SetProperty(ref allegianceID, value);
				
				Owner = GetOwnerState();
			}
		}
		
		public AlignmentToPlayer Owner
		{
			get
			{
				return owner;
			}
			set
			{
				this.SetProperty(ref owner, value);
			}
		}

		void UpdateOwnerID()
		{
			SingleSourceDataBinding binding = OwnerBindings.GetBinding(OwnerIDProperty) as SingleSourceDataBinding;
			if (null == MapObject)
			{
				OwnerID = Guid.Empty;
				binding.Source = null;
			}
			else
			{
				IOwnedMapNode node = MapObject as IOwnedMapNode;
				
				if (null == node)
				{
					binding.Source = null;
					throw new Exception(string.Format("Error: map node is not ownable: {0}", MapObject.TypeID));
				}
				
				binding.Source = node;
			}
		}

		void UpdateAllegianceID()
		{
			SingleSourceDataBinding binding = OwnerBindings.GetBinding(AllegianceIDProperty) as SingleSourceDataBinding;
			if (null == MapObject)
			{
				AllegianceID = Guid.Empty;
				binding.Source = null;
			}
			else
			{
				IOwnedMapNode node = MapObject as IOwnedMapNode;
				
				if (null == node)
				{
					binding.Source = null;
					throw new Exception(string.Format("Error: map node is not ownable: {0}", MapObject.TypeID));
				}
				
				binding.Source = node;
			}
		}
		
		AlignmentToPlayer GetOwnerState()
		{
			if (quitting)
			{
				return AlignmentToPlayer.Neutral;
			}
			
			// Returns Neutral when no service provider or allegiance model is available.
			var allegianceModel = null == ServiceProvider.Current ? null : ServiceProvider.Current.GetRequiredService<AllegianceModel>();
			if (null == allegianceModel)
			{
				return AlignmentToPlayer.Neutral;
			}
			
			return allegianceModel.GetRelationshipToMyPlayer(OwnerID, AllegianceID);
		}
		
		void OnApplicationQuit()
		{
			quitting = true;
		}
		
		protected override void HandleMapObjectChanged ()
		{
			UpdateOwnerID();
			UpdateAllegianceID();
		}
	}
}
