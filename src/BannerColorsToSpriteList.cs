/*
 * Tints two sets of sprite renderers with the local player's banner colors. Awake binds the
 * write-only PrimaryColor and SecondaryColor properties one-way to the player model, so each
 * change of a banner color ID runs a setter. The setter looks the ID up in the static banner color
 * table, scales its 0–255 channels to 0–1 and writes the color to every non-null renderer in the
 * matching array. The bindings collection lives from Awake until OnDestroy disposes it.
 */
using UnityEngine;
using Turbine;
using Turbine.Unity;
using Turbine.Bindings;
using GameShared;
using GameClient;

public class BannerColorsToSpriteList : NotificationMonoBehaviour
{
	public BindingsCollection bindingsCollection;

	public static readonly IBindingTarget PrimaryColorProperty =
	 	PropertyBindingTarget.Register<BannerColorsToSpriteList>("PrimaryColor");

	public static readonly IBindingTarget SecondaryColorProperty =
	 	PropertyBindingTarget.Register<BannerColorsToSpriteList>("SecondaryColor");
	
	[SerializeField]
	SpriteRenderer[] m_RoofSpriteMain;
	
	[SerializeField]
	SpriteRenderer[] m_RoofSpriteSecondary;

	/// <summary>
	/// Fallback returned when the color lookup cannot run or finds no table entry.
	/// </summary>
	ColorHolder defaultColor = new ColorHolder();

	void Awake()
	{
		this.bindingsCollection = new BindingsCollection(this);

		// OneWay mode means values flow only from PlayerModel into the setters below, never back.
		var primaryColorBinding = Binding.Create(ServiceProvider.Current.GetRequiredService<PlayerModel>(),
			"MyPlayer.BannerDescription.ColorPrimary", BindingMode.OneWay);
		this.bindingsCollection.SetBinding(BannerColorsToSpriteList.PrimaryColorProperty, primaryColorBinding);

		var secondaryColorBinding = Binding.Create(ServiceProvider.Current.GetRequiredService<PlayerModel>(),
			"MyPlayer.BannerDescription.ColorSecondary", BindingMode.OneWay);
		this.bindingsCollection.SetBinding(BannerColorsToSpriteList.SecondaryColorProperty, secondaryColorBinding);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		this.bindingsCollection.Dispose();
		this.bindingsCollection = null;
	}

	public DataID PrimaryColor
	{
		set
		{
			// A binding can still push a value after destruction, so the setter returns before
			// touching renderers.
			if (this.IsDestroyed)
			{
				return;
			}
			var holder = GetBannerColor3DForDataID(value);
			// Each channel is divided by 255, e.g. red 128 becomes about 0.502; the Color is then
			// converted to Color32 when passed to the setter.
			SetPrimaryColor( new Color((float)holder.red / 255.0f, (float)holder.green / 255.0f, (float)holder.blue / 255.0f, (float)holder.alpha / 255.0f));
		}
	}

	public DataID SecondaryColor
	{
		set
		{
			if (this.IsDestroyed)
			{
				return;
			}
			var holder = GetBannerColor3DForDataID(value);
			SetSecondaryColor( new Color((float)holder.red / 255.0f, (float)holder.green / 255.0f, (float)holder.blue / 255.0f, (float)holder.alpha / 255.0f));
		}
	}

	ColorHolder GetBannerColor3DForDataID(DataID value)
	{
		// With no service provider, the static table is never queried.
		if (ServiceProvider.Current == null)
		{
			return defaultColor;
		}

		var bannerColorTable = GameShared.StaticDataProvider.Get<GameShared.BannerColorTable>();
		if (bannerColorTable != null)
		{
			// The DataID is cast to long to serve as the table key.
			var bannerColor = bannerColorTable.Get((long)value);
			if (bannerColor != null)
			{
				return bannerColor.ColorHolder3D;
			}
		}
		return defaultColor;
	}

	void SetPrimaryColor(Color32 color)
	{
		// Null slots in the serialized array are skipped.
		for (int i = 0; i < m_RoofSpriteMain.Length; i++)
		{
			if (m_RoofSpriteMain[i] != null)
				m_RoofSpriteMain[i].color = color;
		}
	}

	void SetSecondaryColor(Color32 color)
	{
		for (int i = 0; i < m_RoofSpriteSecondary.Length; i++)
		{
			if (m_RoofSpriteSecondary[i] != null)
				m_RoofSpriteSecondary[i].color = color;
		}
	}
}
