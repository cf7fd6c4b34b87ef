using Turbine;
using UnityEngine;
using UnityEngine.UI;

public class GetCachedSprite : MonoBehaviour
{
	public bool hideWhenNullOrEmpty = false;

	private Image image;
	private SpriteRenderer spriteRenderer;

	private float targetImageAlpha;
	private float targetSpriteRendererAlpha;

    //This can be used to fade the icon in when needed. 
    static private readonly float FadeSpeed = 4.0f;

	[SerializeField]
	private bool shouldFadeSprite = true;

    [SerializeField]
	private string spriteName;
	public string SpriteName
	{
		get { return spriteName; }
		set
		{
			// The old name is released before being replaced, so each name acquired is released
			// once.
			if (SpriteName == value)
			{
				return;
			}

			if (isActiveAndEnabled && !string.IsNullOrEmpty(SpriteName))
			{
				ServiceProvider.Current.GetRequiredService<GameClient.SpriteCache>().ReleaseSprite(SpriteName);
			}

			spriteName = value;

			// When inactive, the fetch waits until OnEnable.
			if (gameObject.activeInHierarchy)
			{
				GetSprite();
			}
		}
	}

	private void GetSprite()
	{
		if (!string.IsNullOrEmpty(SpriteName))
		{
            // The cache calls back through SetSprite, possibly later.
            ServiceProvider.Current.GetRequiredService<GameClient.SpriteCache>().GetSprite(SpriteName, this);
		}
		else
		{
			// An empty name is sent to the null-sprite path directly, which hides the renderers
			// only when hideWhenNullOrEmpty is set.
			SetSprite(null, SpriteName);
		}
	}

	void Awake()
	{
		//Save the image and it's target alpha value to be 
		// used when we want to fade the image back in.
		image = GetComponent<Image>();
		if (image != null)
		{
			targetImageAlpha = image.color.a;
			if (targetImageAlpha == 0)
			{
				//This is abit of a hack (but it's fast). If people actually start
				// creating images and sprite renderers with a 0 alpha this will
				// break.
				shouldFadeSprite = false;
			}
		}


		//Save the sprite renderer and it's target alpha value to be 
		// used when we want to fade the image back in.
		spriteRenderer = GetComponent<SpriteRenderer>();
		if (spriteRenderer != null)
		{
			targetSpriteRendererAlpha = spriteRenderer.color.a;
			if (targetSpriteRendererAlpha == 0)
			{
				//This is abit of a hack (but it's fast). If people actually start
				// creating images and sprite renderers with a 0 alpha this will
				// break.
				shouldFadeSprite = false;
			}
		}
	}

	void OnEnable()
	{
		//If we should fade our sprites and the current sprite is null then
		// set the alpha to zero so that our sprite does not show up until we
		// set it again with SetSprite().
		if (shouldFadeSprite)
		{
			if (IsSpriteNull())
			{
				SetAlphaToZero();
			}
		}

		// The sprite is fetched again on each enable to match the release in OnDisable.
		GetSprite();
	}

	void OnDisable()
	{
		try
		{
			if (!string.IsNullOrEmpty(SpriteName))
			{
				ServiceProvider.Current.GetRequiredService<GameClient.SpriteCache>().ReleaseSprite(SpriteName);
			}
		}
		catch (System.Exception)
		{
			//Do nothing.
			// Occasionally Unity will automatically deactivate a sprite on shutdown
			// after the GameClientServices have shut down causing the exception
			// 'GameClient.SpriteCache' is not bound.'
		}
	}

	void Update()
	{
		if (string.IsNullOrEmpty(SpriteName))
		{
			return;
		}

		if (!shouldFadeSprite)
		{
			return;
		}

		FadeSprite(Time.deltaTime);
	}

	private bool IsSpriteNull()
	{
		return (image != null && image.sprite == null) ||
			   (spriteRenderer != null && spriteRenderer.sprite == null);
	}

	public void SetSprite(Sprite sprite, string spriteName)
	{
		if (sprite == null)
		{
			if (!hideWhenNullOrEmpty)
			{
				return;
			}

			if (null != image)
			{
				image.enabled = false;
			}
			if (null != spriteRenderer)
			{
				spriteRenderer.enabled = false;
			}
			return;
		}

		// A sprite that arrives for a name no longer current is dropped, so late callbacks cannot
		// overwrite a newer sprite.
		if (spriteName != SpriteName)
		{
			return;
		}

		if (shouldFadeSprite)
		{
			// Alpha is set to zero here so Update can fade it back up to the alpha saved in Awake.
			SetAlphaToZero();
		}


		if (null != image)
		{
			image.enabled = false;
			image.sprite = sprite;
			image.enabled = true;
		}
		if (null != spriteRenderer)
		{
			spriteRenderer.enabled = false;
			spriteRenderer.sprite = sprite;
			spriteRenderer.enabled = true;
		}
	}

	/// <summary>
	/// This function tweens the sprite back into existence.
	/// </summary>
	private void FadeSprite(float deltaTime)
	{
		if (image != null && image.enabled)
		{
			if (image.color.a != targetImageAlpha)
			{
				Color color = image.color;
				// Lerp with a fraction of deltaTime times 4 closes the gap exponentially; at 60
				// fps about 6.7% of it per frame, so the target is only approached.
				color.a = Mathf.Lerp(image.color.a, targetImageAlpha, deltaTime * FadeSpeed);
				image.color = color;
			}
		}

		if (spriteRenderer != null && spriteRenderer.enabled)
		{
			if (spriteRenderer.color.a != targetSpriteRendererAlpha)
			{
				Color color = spriteRenderer.color;
				color.a = Mathf.Lerp(spriteRenderer.color.a, targetSpriteRendererAlpha, deltaTime * FadeSpeed);
				spriteRenderer.color = color;
			}
		}
	}

	/// <summary>
	/// This will set the alpha of the sprite to zero.
	/// </summary>
	private void SetAlphaToZero()
	{
		if (null != image)
		{
			Color color = image.color;
			color.a = 0;
			image.color = color;
		}
		if (null != spriteRenderer)
		{
			Color color = spriteRenderer.color;
			color.a = 0;
			spriteRenderer.color = color;
		}
	}
}
