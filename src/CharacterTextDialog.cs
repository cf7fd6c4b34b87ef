/*
 * Shows one line of character dialogue. Setting CharText looks up the speaker, loads the speaker's
 * image as FocusTexture, and shows or hides an optional extra prefab under assetParent. Initialize
 * is the entry point: it casts its argument to CharacterText and resets the dialog position and
 * background dimming. Both assets load asynchronously through AssetBundleUtils promises. The
 * prefab callback checks that the dialog still wants the same asset before replacing the old
 * instance. previousAssetId lets a repeated asset id reuse the existing instance instead of
 * loading it again.
 */
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.UI;
using Turbine.Bindings;
using Turbine.Collections;
using Turbine.Unity;
using GameClient;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

public class CharacterTextDialog : PanelViewMenuBase, IInitializable
{
    [SerializeField]
    Transform assetParent;
    [SerializeField]
    private Transform rootObject;
    [SerializeField]
    private Image tapBlocker;
    private GameObject currentAsset;

    ILogger log = LogManager.GetLogger<CharacterTextDialog>();

    private CharacterText charText;
    public CharacterText CharText
    {
        get { return charText; }
        set
        {
            SetProperty(ref charText, value, "CharText");
            // CharText.Speaker is read here, so assigning a null CharText throws. The speaker and
            // asset are refreshed on every assignment, even when SetProperty finds no change.
            Speaker = StaticDataProvider.Get<CharacterInfoTable>().Get(CharText.Speaker);
            RefreshAsset();
        }
    }

    public Vector3 DialogPosition
    {
        get
        {
            return rootObject.transform.localPosition;
        }
        set
        {
            rootObject.transform.localPosition = value;
        }
    }

    /// <summary>
    /// Captured in Awake so DimBackground can restore the inspector colour after clearing it. Awake
    /// must therefore run before Initialize sets DimBackground.
    /// </summary>
    private Color originalTapBlockerColor;

    public bool DimBackground
    {
        get
        {
            // Any non-zero alpha counts as dimmed. If the original colour has alpha 0, this reads
            // false even after being set to true.
            return tapBlocker.color.a > 0;
        }
        set
        {
            tapBlocker.color = (value ? originalTapBlockerColor : Color.clear);
        }
    }



	void Awake() {
		originalTapBlockerColor = tapBlocker.color;
	}

	public void Initialize(object arg, object panelType) {
		CharText = (CharacterText)arg;
		DialogPosition = Vector3.zero;
		DimBackground = true;
	}

    /// <summary>
    /// Id of the prefab last instantiated. It is set only in InstantiateAsset, so a failed or stale
    /// load leaves it unchanged and the next request for that id fetches again.
    /// </summary>
    private string previousAssetId;

    private void RefreshAsset()
    {
        if (ShouldShowAsset())
        {
            // An id that is already instantiated is just shown again, with no new fetch.
            if (SameAsPreviousAsset())
            {
                assetParent.gameObject.SetActive(true);
                return;
            }

            FetchAndShowNewAsset();
        }
        else
        {
            assetParent.gameObject.SetActive(false);
        }
    }

    private bool ShouldShowAsset()
    {
        return !string.IsNullOrEmpty(CharText.AddedAssetId);
    }

    private bool SameAsPreviousAsset()
    {
        return previousAssetId == CharText.AddedAssetId;
    }


    private CharacterInfo speaker;
	public CharacterInfo Speaker
    {
        get { return speaker; }
        set
        {
            // Remembers the old image name so the sprite is fetched only when it changes. For
            // example, two consecutive lines by the same speaker load the sprite once.
            string previousImage = string.Empty;
            if(Speaker != null)
            {
                previousImage = Speaker.Image;
            }

            SetProperty(ref speaker, value, "Speaker");

            if (Speaker != null && Speaker.Image != previousImage)
            {
                UpdateFocusTexture();
            }
        }
    }

    Sprite focusTexture;

    public Sprite FocusTexture
    {
        get { return focusTexture; }
        set { SetProperty(ref focusTexture, value, "FocusTexture"); }
    }

    void UpdateFocusTexture()
    {
        AssetBundleUtils
            .FetchAssetDeferred<Sprite>(Speaker.Image)
            .Then((loadedTexture) =>
                  {

                if (loadedTexture == null)
                {
                    log.Error("Failed to load {0}", Speaker.Image);
                    return;
                }

                FocusTexture = loadedTexture;
            })
            .Catch((ex) => { log.Error("{0}", ex); });
    }

    private void FetchAndShowNewAsset()
    {
        // Captured so the callbacks can tell whether CharText has since moved on to another asset.
        // A stale result is then dropped without touching the dialog.
        string requestedAssetId = CharText.AddedAssetId;
        AssetBundleUtils
            .FetchAssetDeferred<GameObject>(requestedAssetId)
            .Then( loadedAsset => {
            if (CharText == null || CharText.AddedAssetId != requestedAssetId)
            {
                return;
            }
            if (loadedAsset == null)
            {
                log.Error("Failed to load {0}", CharText.AddedAssetId);
                return;
            }

            // The old instance is destroyed only once its replacement has arrived, so whatever was
            // shown stays visible while loading.
            DestroyPreviousAsset();
            InstantiateAsset(loadedAsset);
            assetParent.gameObject.SetActive(true);
        }).Catch( ex => {
            log.Error("{0}", ex);
            if (CharText == null || CharText.AddedAssetId != requestedAssetId)
            {
                return;
            }
            // After a failed load, the parent is hidden only if this request is still the current
            // one.
            assetParent.gameObject.SetActive(false);
        });
    }

    private void InstantiateAsset(GameObject loadedAsset)
    {
        previousAssetId = CharText.AddedAssetId;
        currentAsset = GameObject.Instantiate(loadedAsset, assetParent);
    }

    private void DestroyPreviousAsset()
    {
        if (currentAsset != null)
        {
            GameObject.Destroy(currentAsset);
        }
    }

}
