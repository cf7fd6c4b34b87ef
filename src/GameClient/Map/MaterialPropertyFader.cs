using UnityEngine;

namespace GameClient.Map
{
	/// <summary>
	/// Fader that manipulates material properties to control fades.
	/// </summary>
	public abstract class MaterialPropertyFader : BaseFader
	{
		const string PropertyNameTooltip = "The name of the property to set alpha color on. By default, most shaders use _Color.";

		#region Unity-editor-exposed fields.
		/// <summary>
		/// The name of the property to set alpha color on.
		/// </summary>
		[SerializeField, Tooltip(PropertyNameTooltip)]
		string propertyName = "_Color";
		#endregion
		/// <summary>
		/// Renderer associated with the GameObject to fade
		/// </summary>
		public Renderer ObjectRenderer { get { return objectRenderer; } }
		/// <summary>
		/// Property ID for the property being manipulated.
		/// </summary>
		protected int PropertyID { get { return propertyID; } }
		/// <summary>
		/// Name of the property being manipulated in the target GameObject's renderer's material.
		/// </summary>
		protected string PropertyName 
		{
			get { return propertyName; }
			set
			{
				propertyName = value;
				// Recomputes the ID so a renamed property takes effect on the next fade tick; the
				// cached ID is never looked up by name again.
				InitPropertyID();
			}
		}

		/// <summary>
		/// Initializes the material fader.
		/// </summary>
		protected override void Init()
		{
			base.Init();

			objectRenderer = gameObject.GetComponent<Renderer>();
			// With no renderer the block and property ID stay unset, so the fade callbacks would
			// fail on this object.
			if (null == objectRenderer)
				return;

			propertyBlock = new MaterialPropertyBlock();
			// Seeds the block with values already set on the renderer, so writing it back later
			// keeps them instead of wiping them.
			objectRenderer.GetPropertyBlock(propertyBlock);
			InitPropertyID();
		}

		/// <summary>
		/// Performs pre-fade tasks.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="eventArgs">Event arguments.</param>
		protected override void BeginFade(object sender, FadeEventArgs eventArgs)
		{
			// Re-reads the block before each fade so values set on the renderer since Init are
			// kept when the block is written back.
			objectRenderer.GetPropertyBlock(propertyBlock);
			UpdateFade(sender, eventArgs);
		}

		/// <summary>
		/// Performs post-fade tasks.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="eventArgs">Event arguments.</param>
		protected override void EndFade(object sender, FadeEventArgs eventArgs)
		{
			UpdateFade(sender, eventArgs);
		}

		/// <summary>
		/// Advances the fade progress by one tick.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="eventArgs">Data about current fade progress.</param>
		protected override void UpdateFade(object sender, FadeEventArgs eventArgs)
		{
			// Subclasses only edit the block; the renderer sees the change only once it is written
			// back on the next line.
			UpdateMaterialProperty(propertyBlock, eventArgs);
			objectRenderer.SetPropertyBlock(propertyBlock);
		}

		/// <summary>
		/// Updates the material property.
		/// </summary>
		/// <param name="propertyBlock">Material property block.</param>
		/// <param name="eventArgs">Event arguments.</param>
		protected abstract void UpdateMaterialProperty(MaterialPropertyBlock propertyBlock, FadeEventArgs eventArgs);

		/// <summary>
		/// Updates the property ID based on the desired property name.
		/// </summary>
		void InitPropertyID()
		{
			// Shader.PropertyToID gives the same integer for the same name, so the ID can be
			// cached rather than hashed per tick.
			propertyID = Shader.PropertyToID(propertyName);
		}

		MaterialPropertyBlock propertyBlock;
		Renderer objectRenderer;
		int propertyID;
	}
}
