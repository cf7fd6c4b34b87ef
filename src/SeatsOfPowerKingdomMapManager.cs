/*
 * Places seat-of-power pins on a canvas for one kingdom map zoom level. Seats come from static
 * data, and their combat-map positions are scaled to canvas positions. Camera move, zoom and
 * animation events, as well as pin selection changes, only set a dirty flag. Update turns that
 * flag into one coroutine pass: while shown, the pass creates pins for seats inside the camera
 * view and returns out-of-view pins to a reuse queue; while hidden, it turns off raycasts. Static
 * state records the zoom-0 manager and a force-selected seat that every manager keeps visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameClient;
using GameClient.SeatsOfPower;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.Logging;
using UnityEngine;
using UnityEngine.Assertions;

public partial class SeatsOfPowerKingdomMapManager : PanelView
{
    /// <summary>
    /// The manager whose ZoomLevel equals this value registers itself as CurrentLowestZoomManager
    /// in Awake.
    /// </summary>
    private static int lowestZoomLevel = 0; //The Zoom value of the farthest zoomed out manager
    /// <summary>
    /// Static, so it is shared by every manager. The seat it names is kept visible whatever the
    /// camera bounds.
    /// </summary>
    private static DataID forceSelectedSeat = DataID.Invalid;
    /// <summary>
    /// If several managers have zoom level 0, the last one to run Awake is kept.
    /// </summary>
    private static SeatsOfPowerKingdomMapManager CurrentLowestZoomManager;

    /// <summary>
    /// Seats whose KingdomMapZoomLevel is below this are skipped. SetZoomLevel shows this manager
    /// only for this exact value.
    /// </summary>
    [SerializeField]
    private int ZoomLevel; // What map zoom level is this SeatsOfPowerManager for?

    [SerializeField]
    private MapPin seatOfPowerPrefab; // the prefab for the individual Seat of Power markers

    /// <summary>
    /// These pins are shown and made clickable with the seat pins and disabled when hidden, but
    /// they are never pooled or removed.
    /// </summary>
    [SerializeField]
    private MapPin[] externalPins;

    public static DataID ForceSelectedSeat
    {
        get
        {
            return forceSelectedSeat;
        }
        private set
        {
            forceSelectedSeat = value;
        }
    }
    [SerializeField]
    private bool defaultShow = false;

    /// <summary>
    /// Bounds.Expand grows the view bounds by this amount in total along each axis, so half of it
    /// is added on each side.
    /// </summary>
    [SerializeField]
    private float expandVisibleBounds = 1.0f;

    /// <summary>
    /// Start caps this at the number of listed seats.
    /// </summary>
    [SerializeField]
    private int preloadPins = 20;

    private List<SeatOfPowerMetadata> seatList = new List<SeatOfPowerMetadata>(); // meta-data about seats

    /// <summary>
    /// Canvas-local position of each listed seat. RemovePin overwrites an entry with the pin's
    /// local position.
    /// </summary>
    private Dictionary<DataID, Vector3> seatLocations = new Dictionary<DataID, Vector3>(); // 2D positions of seats (flat-ified versions of the 3D positions stored in the seats)

    /// <summary>
    /// A seat is in this map only while its pin is shown; ShowPin adds it and RemovePin takes it
    /// out.
    /// </summary>
    private Dictionary<DataID, MapPin> seatPins = new Dictionary<DataID, MapPin>(); // seatPins is now a dictionary containing all the spawned-in seats which are "visible" if they are in this manager's zoom range
    /// <summary>
    /// Created once per seat and handed again to whichever pooled pin shows that seat next.
    /// </summary>
    private Dictionary<DataID, SeatOfPowerEntryManager> seatEntryManagers = new Dictionary<DataID, SeatOfPowerEntryManager>();

    /// <summary>
    /// Scratch list rebuilt each pass, so new pins can be created one per frame after the scan.
    /// </summary>
    private List<SeatOfPowerMetadata> addSeats = new List<SeatOfPowerMetadata>();

    private SeatOfPowerMetadata homeSeat;

    private MapCoord canvasSize; // the width and height of this canvas in 2D screen-space

    private MapRect combatMapSize; // combat map size

    private GameCameraDirector kingdomCameraDirector = null; // the kingdom camera

    /// <summary>
    /// Pins that are hidden and free for ShowPin to reuse, filled by preloading and by RemovePin.
    /// </summary>
    private Queue<MapPin> unusedPins = new Queue<MapPin>();

    /// <summary>
    /// The setter removes the previous home seat from the list, the locations and the pins, then
    /// lists the new one and marks the pins dirty. homeSeat is written only on that adding path; a
    /// null value, or one already in seatList, leaves the field unchanged, which is why
    /// UpdatePlayerHome also clears homeSeat directly.
    /// </summary>
    private SeatOfPowerMetadata HomeSeat
    {
        set
        {
            if (HomeSeat == value)
                return;

            if (HomeSeat != null)
            {
                seatList.Remove(HomeSeat);
                seatLocations.Remove(HomeSeat.DID);
                RemovePin(HomeSeat);
            }

            if (value != null && !seatList.Contains(value))
            {
                AddSeat(value);
                dirty = true;
                homeSeat = value;
                return;
            }
        }
        get
        {
            return homeSeat;
        }
    }

    private bool showing = false;
    private CanvasGroup canvasGroup;

    private FadeTween fadeTween;
    /// <summary>
    /// Looked up on first use and cached afterwards.
    /// </summary>
    public FadeTween FadeTween
    {
        get
        {
            if (fadeTween == null)
            {
                fadeTween = GetComponent<FadeTween>();
            }

            return fadeTween;
        }
    }

    /// <summary>
    /// Registration happens in Awake so that it comes before the Start of any manager.
    /// </summary>
    private void Awake()
    {
        if (this.ZoomLevel == lowestZoomLevel)
        {
            CurrentLowestZoomManager = this;
        }
    }

    // Use this for initialization
    private void Start()
    {
        // Each of these handlers only marks the pins dirty, so several camera events in one frame
        // lead to a single update pass.
        kingdomCameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.Kingdom);
        kingdomCameraDirector.TranslationControl.OnCameraMove += OnCameraMove;
        kingdomCameraDirector.ZoomControl.OnCameraZoom += OnCameraZoom;
        kingdomCameraDirector.AnimationControl.OnAnimUpdate += OnCameraAnimate;

        MapPinRadialUIManager.Current.OnSelectedPinChanged.AddListener(OnSelectedPinChanged);

        // Get the CanvasGroup
        canvasGroup = GetComponent<CanvasGroup>();

        // Canvas size is calculated from the RectTransform rect.
        RectTransform rectTransform = GetComponent<RectTransform>();
        // Taken once in Start, so seat positions follow the canvas size at that moment.
        canvasSize = new MapCoord(rectTransform.rect.width, rectTransform.rect.height);

        // Get the map size from the CombatMap service
        combatMapSize = ServiceProvider.Current.GetRequiredService<CombatMapModel>().MapExtents;

        // Get the meta-data for the seats from static data
        SeatOfPowerTable seatTable = StaticDataProvider.Get<SeatOfPowerTable>();
        // A manager at zoom 2 lists seats with KingdomMapZoomLevel 2 or higher and skips those at
        // 1, so the zoom-0 manager lists every seat shown on the kingdom map.
        foreach (SeatOfPowerMetadata seat in seatTable.Values)
        {
            // If our zoom level does not include this seat... skip it
            if (seat.KingdomMapZoomLevel < this.ZoomLevel || !seat.DisplayOnKingdomMap)
                continue;

            AddSeat(seat);
        }

        this.transform.hierarchyCapacity = seatList.Count;

        if (this.preloadPins > seatList.Count)
            this.preloadPins = seatList.Count;

        // Preload some seat prefabs for better performance - re-use generated prefabs!
        for (int i = 0; i < preloadPins; i++)
        {
            // Preloaded pins start with raycasts off and wait in the queue until ShowPin takes
            // them.
            MapPin seat = LoadNewPin();
            seat.CanvasGroup.blocksRaycasts = false;
            unusedPins.Enqueue(seat);
        }

        if (!defaultShow)
        {
            showing = false;
            canvasGroup.alpha = 0.0f;
        }
        else
        {
            showing = true;
            Transitioner.TransitionShow();
            UpdateVisiblePins();
        }
    }

    private void OnEnable()
    {
        // The first OnEnable runs before Start has fetched the CanvasGroup, so this call does
        // nothing.
        if (canvasGroup == null)
        {
            return;
        }

        if (showing)
        {
            canvasGroup.alpha = 1.0f;
            UpdateVisiblePins();
        }
        else
        {
            canvasGroup.alpha = 0.0f;
        }

        UpdatePlayerHome();
    }

    private void UpdatePlayerHome()
    {
        MapServiceClient.MapHome home = PlayerModel.Current.MapHome;

        NodeToTypeTable table = StaticDataProvider.Get<NodeToTypeTable>();

        NodeToType nodeType;
        // An unrecognised home type clears the home seat and removes it from the seat list.
        if (!table.TryGet(home.TypeID, out nodeType))
        {
            // The field may have changed to an unrecognized value.
            HomeSeat = null;
            // Assigning null through the property does not write the field, so it is cleared here
            // as well.
            homeSeat = null;
            return;
        }

        if (nodeType.NodeType == NodeTypes.PlayerKeep)
        {
            HomeSeat = null;
            homeSeat = null;
        }

        SeatOfPowerTable seatTable = StaticDataProvider.Get<SeatOfPowerTable>();

        // If the PlayerModel Keep is set to a seat, then mark this as the Home seat for rendering below
        HomeSeat = seatTable.Get(home.TypeID);
    }

    private void OnCameraAnimate()
    {
        UpdateVisiblePins();
    }

    private void OnCameraZoom(float delta)
    {
        UpdateVisiblePins();
    }

    private void OnCameraMove(Vector3 delta)
    {
        UpdateVisiblePins();
    }

    /// <summary>
    /// Showing waits 60% of the fade duration before fading in, for example 0.3 s for a 0.5 s fade.
    /// Hiding starts at once from the current alpha. A hide happens only while the object is active
    /// and shown.
    /// </summary>
    public void SetZoomLevel(int zoom)
    {
        if (zoom == this.ZoomLevel)
        {
            if (!showing)
            {
                showing = true;
                this.UpdateVisiblePins();

                this.FadeTween.Delay = this.FadeTween.Duration * 0.6f;
                this.FadeTween.toAlpha = 1.0f;
                Transitioner.TransitionShow();

            }
        }
        else
        {
            if (gameObject.activeSelf && showing)
            {
                showing = false;

                this.FadeTween.Delay = 0.0f;
                this.FadeTween.toAlpha = canvasGroup.alpha;
                Transitioner.TransitionHide();

                this.UpdateVisiblePins();
            }
        }
    }

    /// <summary>
    /// Lists the seat and keeps its position on this canvas, from the seat's place on the combat
    /// map; a seat with no place on the map is not listed.
    /// </summary>
    private void AddSeat(SeatOfPowerMetadata seat)
    {
        MapRect seatRect;
        if (!StaticDataProvider.Get<SeatOfPowerTranslatedDataTable>().TryGetRect(seat.DID.ID, out seatRect))
        {
            return;
        }

        // The centre of the seat's rectangle is what gets placed on the canvas.
        MapCoord location = GetTranslatedLocation(seatRect.Center);
        seatList.Add(seat);
        seatLocations[seat.DID] = new Vector3(location.x, location.y, 0f);
    }

    /// <summary>
    /// Scales a combat-map point to canvas space. For a 1000 × 800 map on a 500 × 400 canvas, (250,
    /// 400) becomes (0.25, 0.5) and then (125, 200).
    /// </summary>
    private MapCoord GetTranslatedLocation(MapCoord coords)
    {
        // normalize coordinates, then translate to canvas positions
        MapCoord translatedLoc = new MapCoord((coords.x / combatMapSize.Width), (coords.y / combatMapSize.Height));

        translatedLoc.x = translatedLoc.x * canvasSize.x;
        translatedLoc.y = translatedLoc.y * canvasSize.y;

        return translatedLoc;
    }

    /// <summary>
    /// Set by every change; Update clears it and starts at most one pass per frame.
    /// </summary>
    private bool dirty = false;
    private void UpdateVisiblePins()
    {
        dirty = true;
    }

    private void Update()
    {
        if (dirty)
        {
            dirty = false;

            if (showing)
            {
                // StopAllCoroutines cancels a pass that is still running, and any other coroutine
                // on this component.
                StopAllCoroutines();
                StartCoroutine(UpdatePinsCoroutine());
            }
            else
            {
                StopAllCoroutines();
                StartCoroutine(DisablePinsCoroutine());
            }
        }
    }

    /// <summary>
    /// Creates the pin even for a seat outside the camera view. The seat still needs an entry in
    /// seatLocations, or ShowPin fails.
    /// </summary>
    public MapPin GetPin(DataID seatDID)
    {
        if (!this.seatPins.ContainsKey(seatDID))
        {
            //If it doesn't exist in the seat pins, create it forcibly
            this.ShowPin(StaticDataProvider.Get<SeatOfPowerTable>().Get(seatDID));
        }

        return this.seatPins[seatDID];
    }

    public static void ForceSelectPin(DataID seatDID)
    {
        ForceSelectedSeat = seatDID;
        // Requires a zoom-0 manager to have run Awake.
        CurrentLowestZoomManager.GetPin(seatDID).SelectPin();
    }

    private IEnumerator DisablePinsCoroutine()
    {
        // Turns off clicks on one pin per frame.
        foreach (var seat in seatPins.Values)
        {
            seat.CanvasGroup.blocksRaycasts = false;
            yield return null;
        }
        for (int i = 0; i < externalPins.Length; ++i)
        {
            externalPins[i].CanvasGroup.blocksRaycasts = false;
            yield return null;
        }
    }
    private IEnumerator UpdatePinsCoroutine()
    {
        var camera = kingdomCameraDirector.ActiveCamera;
        Vector3 bottomLeft = CameraDirectorUtils.ProjectViewportToWorldPoint(camera, new Vector3(0, 0));
        Vector3 bottomRight = CameraDirectorUtils.ProjectViewportToWorldPoint(camera, new Vector3(1, 0));
        Vector3 topLeft = CameraDirectorUtils.ProjectViewportToWorldPoint(camera, new Vector3(0, 1));
        Vector3 topRight = CameraDirectorUtils.ProjectViewportToWorldPoint(camera, new Vector3(1, 1));

        // The box starts at the projected bottom-left corner with a height of 1 and grows to take
        // in the other three corners. Pin positions are then tested in world space via
        // TransformPoint.
        Bounds bounds = new Bounds(bottomLeft, new Vector3(0, 1, 0));
        bounds.Encapsulate(bottomRight);
        bounds.Encapsulate(topLeft);
        bounds.Encapsulate(topRight);
        bounds.Expand(expandVisibleBounds);

        addSeats.Clear();

        for (int i = 0; i < seatList.Count; ++i)
        {
            var seat = seatList[i];

            var pos = seatLocations[seat.DID];
            // The force-selected seat stays shown even when it is outside the bounds.
            if (bounds.Contains (this.transform.TransformPoint(pos)) || seat.DID == forceSelectedSeat)
            {
                MapPin seatPin = null;
                bool foundPin = seatPins.TryGetValue(seat.DID, out seatPin);
                if (foundPin)
                {
                    seatPin.CanvasGroup.blocksRaycasts = true;
                    seatPin.UpdateSelectedState();
                }
                else
                {
                    addSeats.Add(seat);
                }
            }
            else
            {
                RemovePin(seat);
            }
        }
        
        // One wait object is reused, and one new pin is shown per end of frame.
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        for(int i = 0; i < addSeats.Count; ++i)
        {
            ShowPin(addSeats[i]);
            yield return wait;
        }

        for(int i = 0; i < externalPins.Length; ++i)
        {
            externalPins[i].Show();
            externalPins[i].UpdateSelectedState();
            // An external pin costs a frame only when its raycast state actually changes.
            if(!externalPins[i].CanvasGroup.blocksRaycasts)
            {
                externalPins[i].CanvasGroup.blocksRaycasts = true;
                yield return wait;
            }
        }
    }

    private MapPin LoadNewPin()
    {
        // The pin is created at the world origin and then parented; its local rotation and scale
        // are reset afterwards.
        MapPin seat = (MapPin)GameObject.Instantiate(seatOfPowerPrefab, Vector3.zero, Quaternion.identity);

        seat.transform.SetParent(this.transform, true);
        seat.transform.localRotation = Quaternion.identity;
        seat.transform.localScale = Vector3.one;

        seat.ZoomLevel = this.ZoomLevel;

        return seat;
    }

    private void ShowPin(SeatOfPowerMetadata seat)
    {
        // Queues the seat's data request before the pin is shown.
        SeatsOfPowerModel.Current.AddSeatToBackOfRequestList(seat.DID);

        MapPin seatPin = null;
        if (unusedPins.Count <= 0)
        {
            seatPin = LoadNewPin();
        }
        else
        {
            seatPin = unusedPins.Dequeue();
        }

        // Dictionary.Add throws for a seat that is already shown, so both callers check seatPins
        // first.
        seatPins.Add(seat.DID, seatPin);

        seatPin.transform.localPosition = seatLocations[seat.DID];
        seatPin.CanvasGroup.blocksRaycasts = true;

        SeatOfPowerEntryManager entryManager = null;
        if (!seatEntryManagers.TryGetValue(seat.DID, out entryManager))
        {
            entryManager = new SeatOfPowerEntryManager(seat);
            seatEntryManagers.Add(seat.DID, entryManager);
        }

        seatPin.SeatEntryManager = entryManager;
        seatPin.Show();
        seatPin.UpdateSelectedState();
    }

    private void OnSelectedPinChanged(MapPin pin)
    {
        UpdateVisiblePins();
    }

    /// <summary>
    /// Returns whether a pin was shown. The pin is deselected, made unclickable, hidden and queued
    /// for reuse.
    /// </summary>
    private bool RemovePin(SeatOfPowerMetadata seat)
    {
        MapPin removePin = null;
        if (seatPins.TryGetValue(seat.DID, out removePin))
        {
            //cache the transform
            seatLocations[seat.DID] = removePin.transform.localPosition;

            MapPinRadialUIManager.Current.DeselectPin(removePin);
            removePin.CanvasGroup.blocksRaycasts = false;
            seatPins.Remove(seat.DID);
            unusedPins.Enqueue(removePin);

            removePin.Hide(false, null);

            return true;
        }

        return false;
    }
}
