/*
 * A UI command whose parameter is a serialized catalog category. The parameter is set from the
 * category at Start and reset whenever Category changes, so invoking the command passes the
 * current category.
 */
using UnityEngine;

using Turbine.Unity.UI;

using GameClient;
using GameShared;
using Turbine.ComponentModel;


namespace GameClient {
	public class CatalogCategoryCommand : UICommand 
	{
		[UnityEngine.SerializeField]
		protected CatalogCategory category;

		public virtual CatalogCategory Category
		{
			get { return category;  }
			set
			{ 
				SetProperty ( ref category, value, "Category", OnPanelOptionsChanged );

			}

		}

		protected override void Start()
		{
			// Runs before base.Start so the parameter is already in place.
			ResetCommandParameter();
			base.Start();
		}

		protected virtual void OnPanelOptionsChanged(CatalogCategory oldValue, CatalogCategory newValue)
		{
			ResetCommandParameter();
		}

		protected virtual void ResetCommandParameter()
		{
			CommandParameter = category;
		}
	}
}
