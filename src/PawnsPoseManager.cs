using GameClient;
using GameShared;
using Turbine.Logging;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Turbine;
using Turbine.Threading.Tasks;

/// <summary>
/// The PoseManager is for managing the different poses of the characters including the playable races and monsters
/// </summary>
public class PawnsPoseManager : MonoBehaviour
{
    #region Serialized variables
    /// <summary>The VFX played for the combat pose</summary>
    [Header("Combat"), SerializeField]
    private GameObject m_combatVfx_GO;
    /// <summary>The transform that another object is holding until it begins expecting that the VFX is in its destination like it being in a purple men's hands for example.
    /// So the object in the man's hand goes to the combat transform.</summary>
    [SerializeField]
    private Transform combatTransform;
    // The Veterancy VFX in the current Race Combat vfx game object statics scripts will have the Veterancy VFX following the SceneObject-Root, but we don't want that.
    // So resetTimer is going to make it so after the resetTimer has expired it will destroy the .
    [SerializeField]
    private float m_combat_TransitionVFXDelay;
    [SerializeField]
    private float m_combat_duration;

    [Header("Attack"), SerializeField]
    private float m_attack_VFXDelay;
    [SerializeField]
    private Transform attackTransform;
    [SerializeField]
    private GameObject m_attackVfx_GO;
    [SerializeField]
    private GameObject m_hitVfx_GO;
    [SerializeField]
    private float m_attack_duration;

    [Header("Defeat"), SerializeField]
    private GameObject m_defeatVfx_GO;
    [SerializeField]
    private Transform defeatTransform;
    [SerializeField]
    private float m_defeat_duration = 2f;
    [SerializeField]
    private float m_defeat_TransitionVFXDelay;

    [Header("Victory"), SerializeField]
    private GameObject m_victoryVfx_GO;
    [SerializeField]
    private Transform victoryTransform;
    [SerializeField]
    private float m_victory_duration = 1.5f;
    [SerializeField]
    private float m_victory_TransitionVFXDelay;


    [Header("Other Properties"), Tooltip("Mesh Renderer"), SerializeField]
    private Transform pawnMeshTransform;
    /// <summary>This is for Reading the Rotation of the Prefab. We need to get the SO to always rotate in the same direction of the Prefab that is rotated.</summary>
    [SerializeField]
    private Transform m_RotationReader;

    /// <summary>This is not manually set, but it is updated to what ever valid element monster component has this script. (Does a bit of magic)</summary>
    [SerializeField]
    private Transform markerHitLocation;
    private Transform targetHitLocation;
    // Start of making Vfx only play in the timer...
    private float poseVfxTimer = 0;
    [Tooltip("This is field is for the Rotation transform and Animator component"), SerializeField]
    private GameObject animatedPawn;
    private Animator animator;

    #endregion
    #region Hidden Variables
    #region VfxTimers
    private float combatVfxResetTimer = 0;

    private float attackVfxResetTimer = 0;

    private float victoryVfxResetTimer = 0;
    
    private float defeatVfxResetTimer = 0;

    private float hitVfxResetTimer = 0;

    #endregion


    private PawnPose currentPose = PawnPose.Idle;
    #region MonsterShaders

    [Tooltip("The amount of time in seconds before the monster starts to fade once defeated"), SerializeField]
    private float FadeDelay = 0.5f;
    [Tooltip("The amount of time in seconds over which the monster fades"), SerializeField]
    private float FadeLength = 1f;
    private float defeatToIdleTimer;

    private bool isMonster;
    private MaterialPropertyBlock materialPropertyBlock;
    private Renderer meshRenderer;
    private Material meshMaterial;
    private static Shader shaderAlpha = null;
    private static Shader shaderIntensity;
    private Shader originalShader;
    // transform of the prefab that I used to read the rotation of the main prefab object
    // RotationReader in the Inspector
    // I want the rotationReader to always be used for checking the rotation of the main object
    // Even during the Defeat posetimer, where the main object will dying and breaking apart
    private Transform pawnRotator;
    private float fadeTimer;

    #endregion
    private Turbine.Logging.ILogger Log = null;
    private Vector3 m_Target = Vector3.zero;
    #endregion

    #region Events

    /// <summary>
    /// StaticMonsterPrefab Delegate Event of type: void Monster <paramref name="npc"/>/>
    /// </summary>
    /// <param name="npc"></param>
    public delegate void DefeatCompleteDelegate(GameObject npc);

    /// <summary>
    /// Event for StaticMonsterPrefab calling back after it has defeat and finished it's defeat sequence.
    /// </summary>
    public event DefeatCompleteDelegate OnDefeatComplete
    {
        add
        {
            onDefeatComplete += value;

            // Make sure this function is called once we have finished our vfx for the defeat sequence, otherwise the defeat event will not be called.
            // If we thought that it could never happen like in instances where our the component that uses this shut down.. Or there aren't any VFX.
            // Then we would not be able to unregister for the callback event and so we would get a null reference or an infinite sequence/action cycle. Cool!
            IUnityTaskScheduler scheduler = ServiceProvider.Current.GetService<IUnityTaskScheduler>();
            scheduler.StartCoroutine(EnsureDefeatCompleteInvocation());
        }

        remove
        {
            onDefeatComplete -= value;
        }
    }
    private event DefeatCompleteDelegate onDefeatComplete;
    #endregion

    #region Public Properties
    /// <summary>
    /// Total time of the combat sequence from start to finish
    /// </summary>
    public float TotalCombatTime
    {
        // Sum of delays and durations for combat followed by attack, e.g. 0.5 + 0.3 + 1 + 1.2 = 3
        // seconds.
        get { return m_combat_TransitionVFXDelay + m_attack_VFXDelay + m_combat_duration + m_attack_duration; }
    }

    public Vector3 Target
    {
        get { return m_Target; }
        set
        {
            m_Target = value;
            // Re-enables Update so the rotation follows the new target even after idle disabled
            // this component.
            enabled = true;
        }
    }

    public PawnPose CurrentPose
    {
        get { return currentPose; }
        // Passing the stored pose as old lets SetPose skip same-pose sets and run the matching
        // exit step.
        set { SetPose(currentPose, value); }
    }

    /// <summary>
    /// Gets or sets the target hit location.
    /// this is where the attackVFX will instantiate what our hitVfx_GO.
    /// </summary>
    /// <value>The target hit location.</value>
    public Transform TargetHitLocation
    {
        get { return targetHitLocation; }
        set { targetHitLocation = value; }
    }

    
    /// <summary>
    /// This is not being updated currently, but it is effectively used in the GetComponent<MonsterAction...>() region
    /// So for now, it would always be the current monster-type Components, StaticMonsterPrefab,StationaryMonster, or UnmovingActionComponent that sends it.
    /// </summary> 
    public Transform MarkerHitLocation
    {
        get { return markerHitLocation; }
        set { markerHitLocation = value; }
    }
    #endregion

    #region MonoCallbackMethods
    // Use this for initialization
    void Start()
    {
        Log = LogManager.GetLogger<PawnsPoseManager>();
        currentPose = PawnPose.Idle;
        // The reader looks at a point along the target direction; the pawn copies only its yaw
        // below.
        m_RotationReader.LookAt(transform.position + (2 * m_Target));
        animator = animatedPawn.GetComponent<Animator>();

        // Find the material for alpha channel if it was not previously initialized
        if (shaderAlpha == null)
        {
            shaderAlpha = Shader.Find("Turbine/Unlit-Diffuse-Alpha");
        }

        if (shaderIntensity == null)
        {
            shaderIntensity = Shader.Find("Turbine/Unlit-Diffuse-Intensity");
        }

        // Monsters fade by alpha; other pawns fade by intensity in DefeatShaderTransition.
        if (this.GetComponent<Monster>() != null)
        {
            isMonster = true;
        }

        pawnRotator = animatedPawn.GetComponent<Transform>();
        pawnRotator.localEulerAngles = new Vector3(0, m_RotationReader.localEulerAngles.y, 0);

        materialPropertyBlock = new MaterialPropertyBlock();
        MaterialInitialize();
    }

    private void MaterialInitialize()
    {
        // Some Pawns, that are monsters and expected to be affected by the graphics settings,
        // do not know how to handle MaterialPropertyBlocks. For instance, this method initializes
        // how one monster is altered and other elements relating to the DefeatShaderTransition();
        // After our testing, for it to work each monster requires to modify their particular
        // shader.  For those that do not have/need self-modifying shaders this script will handle that.
        meshRenderer = pawnMeshTransform.GetComponent<SkinnedMeshRenderer>();
        if (meshRenderer == null)
        {
            meshRenderer = pawnMeshTransform.GetComponent<Renderer>();
        }

        if (meshRenderer == null)
        {
            Log.Error("{0} does not have a SkinnedMeshRenderer or Renderer on it! So we failed MaterialInitialize()!", gameObject.name);
            return;
        }

        // Renderer.material yields a per-renderer material, so swapping its shader affects only
        // this pawn.
        meshMaterial = meshRenderer.material;
        originalShader = meshMaterial.shader;
    }

    // Update is called once per frame
    void Update()
    {
        // Read the current rotation of Y and calculate for the PoseManger Object to move in that direction.
        // This makes it so that the pose manager properly rotate and thus like the SceneObjects that get it's hitLocs and positions

        m_RotationReader.LookAt(transform.position + (2 * m_Target));
        pawnRotator.localEulerAngles = new Vector3(0, m_RotationReader.localEulerAngles.y, 0);
        #region VfxDeactivationTimer

        // Each pose's reset timer runs down only while that pose is not active, so its effects
        // live on after the pose ends.
        if (currentPose != PawnPose.Combat)
        {
            VfxDeactivationTimer(ref combatVfxResetTimer);
        }

        if (currentPose != PawnPose.Attack)
        {
            VfxDeactivationTimer(ref attackVfxResetTimer);
            VfxDeactivationTimer(ref hitVfxResetTimer);
        }

        if (currentPose != PawnPose.Victory)
        {
            VfxDeactivationTimer(ref victoryVfxResetTimer);
        }

        if (currentPose != PawnPose.Defeat)
        {
            VfxDeactivationTimer(ref defeatVfxResetTimer);
        }
        #endregion

        switch (currentPose)
        {
            case PawnPose.Idle:
                UpdateIdle();
                break;
            case PawnPose.Combat:
                UpdateCombat();
                break;
            case PawnPose.Attack:
                UpdateAttack();
                break;
            case PawnPose.Defeat:
                UpdateDefeat();
                break;
            case PawnPose.Victory:
                UpdateVictory();
                break;
        }
    }

    void OnDisable()
    {
        // Caveat that the warnings will be active, because if a player is playing a combat anim then runs away, it will trigger this... no idea why it is called...
        // Will need to make it so it does not get called in these instances it is a constant spam of 4 when running and abusing the combat VFX...

        if (defeatToIdleTimer > 0)
        {
            LogManager.GetLogger<PawnsPoseManager>().Warn("{0} did not finish it defeat Vfx!", transform.name);
        }

        if (currentPose != PawnPose.Idle)
        {
            LogManager.GetLogger<PawnsPoseManager>().Error("{0} was destroyed before making it back to Idle!", transform.name);
        }
        // Clears timers and destroys spawned effects so a re-enabled pawn starts from idle with no
        // leftovers.
        ResetPawn();
    }

    #endregion

    #region Pose Setters

    /// <summary>
    /// Used to reset the pawn and its timers back to the idle pose.
    /// </summary>
    private void ResetPawn()
    {
        currentPose = PawnPose.Idle;
        hitVfxResetTimer = 0;
        attackVfxResetTimer = 0;
        defeatVfxResetTimer = 0;
        victoryVfxResetTimer = 0;
        combatVfxResetTimer = 0;

        // The static cycling sequence constantly instantiates Prefabs that don't have a native script
        // that can destroy them after their animations are done.  Destroying by caching our instantiation
        // and persisting until our pose is well defined and untouchable until it's finished playing its
        // vfx sequence.
        for (int i = 0; i < instantiatedParticles.Count; i++)
        {
            Destroy(instantiatedParticles[i]);
        }
        instantiatedParticles.Clear();
    }

    #region Test Code
    /// Enum for users to test in edit mode
    [SerializeField]
    private PawnsPoseManager.PawnPose testPose;
    #endregion

    private void OnValidate()
    {
        // Lets the inspector dropdown drive the pose in the editor; the property setter keeps
        // entry and exit steps in order.
        if (testPose != currentPose)
        {
            CurrentPose = testPose;
        }
    }

    #endregion

    /// <summary>
    /// Used to set the Pawn's expected vfx to the right pose state and expected timer, active buffer and other stuffs.
    /// </summary>
    /// <param name="oldPose">The Pawn's Pose that we start in</param>
    /// <param name="newPose">The Destination Pose</param>
    private void SetPose(PawnPose oldPose, PawnPose newPose)
    {
        // Don't bother changing the pose if its not changing
        if (oldPose == newPose)
        {
            return;
        }

        // The pose is stored before the exit and entry calls, so anything they read already sees
        // the new pose.
        currentPose = newPose;

        // Test code. see pose manager inspector dropdown at the top. (honestly could just be useful for editor initialized testings)
        testPose = newPose;
        enabled = true;

        switch (oldPose)
        {
            case PawnPose.Idle:
                ExitIdle();
                break;
            case PawnPose.Combat:
                ExitCombat();
                break;
            case PawnPose.Attack:
                break;
            case PawnPose.Defeat:
                ExitDefeat();
                break;
            case PawnPose.Victory:
                ExitVictory();
                break;
        }
        switch (newPose)
        {
            case PawnPose.Idle:
                StartIdle();
                break;
            case PawnPose.Combat:
                StartCombat();
                break;
            case PawnPose.Attack:
                StartAttack();
                break;
            case PawnPose.Defeat:
                StartDefeat();
                break;
            case PawnPose.Victory:
                StartVictory();
                break;
        }
    }

    #region Private Expected Pose Methods
    #region StartStuffs
    private void StartIdle()
    {

    }
    private void StartCombat()
    {
        poseVfxTimer = m_combat_TransitionVFXDelay;
        combatVfxResetTimer = m_combat_duration;

        // The Startup for Combat VFX does not use a VFXDeactivationTimer to handle deactivation
        // which means it is expected to handle its own deactivation thru the StartUp,UpdateStatus,VFXDeactivators route.
        // Some VFX (specifically the Monsters) use AngleStatusTransRangesOverride.cs to handle the transitioning from
        // each status of the CreatureAction using the animationStatusMonitor and the specifier of the status state.
        // Otherwise for use with CreatureAction .cs it is expected that their fields for this match their status times upon callback.
        // ASTRO / StaticMonsterActions.cs -See their parameter "secondsPerAnimation" the initialization of on all static monster pawns.
        if (poseVfxTimer == 0)
        {
            InstantiateVfx(m_combatVfx_GO, combatTransform);
        }
    }
    private void StartAttack()
    {
        try
        {
            poseVfxTimer = m_attack_VFXDelay;
            attackVfxResetTimer = m_attack_duration;

            // Reset Our Hit VFX when ever we start an attack
            hitVfxResetTimer = 0;

            if (targetHitLocation != null)
            {
                m_hitVfx_GO.GetComponent<Transform>().position = targetHitLocation.position;
            }

            if (poseVfxTimer == 0)
            {
                InstantiateVfx(m_attackVfx_GO, attackTransform);

                // Create the Hit vfx on attack/hit being made.
                if (targetHitLocation != null)
                {
                    InstantiateVfx(m_hitVfx_GO, targetHitLocation);
                }
            }
        }
        catch (System.Exception e)
        {
            Log.Error(e.ToString());
        }
    }
    private void StartDefeat()
    {
        try
        {
            poseVfxTimer = m_defeat_TransitionVFXDelay;
            defeatVfxResetTimer = m_defeat_duration;

            // Defeat lasts as long as its reset timer; fading starts FadeDelay seconds after the
            // defeat effect is spawned.
            defeatToIdleTimer = defeatVfxResetTimer;
            fadeTimer = FadeLength;

            if (animator != null)
            {
                animator.SetTrigger("Death");
            }

            if (poseVfxTimer == 0)
            {
                InstantiateVfx(m_defeatVfx_GO, defeatTransform);
            }
        }
        catch (System.Exception e)
        {
            Log.Error(e.ToString());
        }
    }
    private void StartVictory()
    {
        try
        {
            poseVfxTimer = m_victory_TransitionVFXDelay;
            victoryVfxResetTimer = m_victory_duration;
            if (poseVfxTimer == 0)
            {
                InstantiateVfx(m_victoryVfx_GO, victoryTransform);
            }
        }
        catch (System.Exception e)
        {
            Log.Error(e.ToString());
        }
    }

    #endregion
    #region UpdateStuffs
    private void UpdateIdle()
    {
        // Once every effect timer has run out, the component disables itself so idle pawns cost no
        // per-frame work.
        if (combatVfxResetTimer <= 0 && attackVfxResetTimer <= 0 && defeatVfxResetTimer <= 0
        && victoryVfxResetTimer <= 0 && hitVfxResetTimer <= 0)
        {
            enabled = false;
        }
    }

    private void UpdateCombat()
    {
        if (!PoseTransitionTimer(ref poseVfxTimer, m_combatVfx_GO, combatTransform))
        {
            // Combat always hands on to attack once its delay has passed, and attack then returns
            // to idle.
            CurrentPose = PawnPose.Attack;
        }
    }
    private void UpdateAttack()
    {
        if (!AttackPoseTransitionTimer(ref poseVfxTimer, m_attackVfx_GO, m_hitVfx_GO, attackTransform))
        {
            CurrentPose = PawnPose.Idle;
        }
    }
    private void UpdateDefeat()
    {
        if (!PoseTransitionTimer(ref poseVfxTimer, m_defeatVfx_GO, defeatTransform))
        {
            defeatToIdleTimer -= Time.deltaTime;
            // Example: duration 2 and FadeDelay 0.5 start the fade once 1.5 seconds remain.
            if (defeatToIdleTimer <= (defeatVfxResetTimer - FadeDelay))
            {
                fadeTimer -= Time.deltaTime;
                DefeatShaderTransition(fadeTimer);
                if (blobShadow != null && blobShadow.GetComponent<Animator>() != null)
                {
                    blobShadow.GetComponent<Animator>().SetTrigger("Fade");
                }
            }
            if (defeatToIdleTimer <= 0)
            {
                CurrentPose = PawnPose.Idle;
            }
        }
    }
    private void UpdateVictory()
    {
        if (!PoseTransitionTimer(ref poseVfxTimer, m_victoryVfx_GO, victoryTransform))
        {
            CurrentPose = PawnPose.Idle;
        }
    }
    #endregion
    #region ExitStuffs
    private void ExitIdle()
    {

    }
    private void ExitCombat()
    {
    }
    private void ExitVictory()
    {
    }
    private void ExitDefeat()
    {
        // Leaving defeat fires the completion callback at most once, since DefeatComplete clears
        // the event.
        DefeatComplete();
    }

    #endregion

    #endregion

    #region Callback Methods

    /// <summary>
    /// This method is to ensure the defeat callback will happen.
    /// it is in case our Pose manager decides to auto-shutdown,
    /// in situations such as the one we dealt with when adding this I believe it was because the playback environment
    /// was getting shut down before we could callback with our event. It could be totally different circumstance but
    /// the main important thing is that we succeeded in getting our callback.
    /// </summary>
    /// <returns>A delay which is more than our VFX sequence takes before we callback so we are highly sure the attack will callback</returns>
    private IEnumerable EnsureDefeatCompleteInvocation()
    {
        // Waits one second longer than the defeat and combat times combined, so the callback still
        // fires if the pose never leaves defeat.
        float waitDelay = 1 + m_defeat_duration + m_defeat_TransitionVFXDelay + TotalCombatTime;
        yield return new WaitForSeconds(waitDelay);

        DefeatComplete();
    }

    private void DefeatComplete()
    {
        if (onDefeatComplete != null)
        {
            // Invoke so DefeatedExperienceChunk.cs can start it's sequence, then set my event to null so we don't invoke it again!
            onDefeatComplete(gameObject);
            // Clearing the event keeps the normal exit and the delayed coroutine from both
            // invoking listeners.
            onDefeatComplete = null;
        }
    }
    #endregion

    #region VfxDeactivationTimer
    /// <summary>
    /// Returns false once the timer has reached zero; it never drops further than one frame below
    /// zero.
    /// </summary>
    private bool VfxDeactivationTimer(ref float timer)
    {
        if (timer <= 0)
        {
            return false;
        }

        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            return false;
        }
        return true;
    }
    #endregion
    #region Pose Trans Timer
    /// <summary>
    /// Uses a timer to countdown the expected transition.
    /// </summary>
    /// <param name="vfxTimer">A reference to the timer for this transition</param>
    /// <param name="vfx_go">The vfx gameobject that will serve as the vfx to play for this transtion</param>
    /// <param name="trans">The vfxHoldingLoc Transform</param>
    /// <returns>Returns whether the timer for the pose is still active</returns>
    private bool PoseTransitionTimer(ref float vfxTimer, GameObject vfx_go, Transform trans)
    {
        if (vfxTimer <= 0)
        {
            return false;
        }

        // The effect spawns on the frame the delay crosses zero and true is still returned, so the
        // pose changes on the next frame.
        vfxTimer -= Time.deltaTime;
        if (vfxTimer <= 0)
        {
            InstantiateVfx(vfx_go, trans);
        }
        return true;
    }

    private bool AttackPoseTransitionTimer(ref float vfxTimer, GameObject vfx_go, GameObject vfx_hitGo, Transform vfxHoldingLocation)
    {
        if (vfxTimer <= 0)
        {
            return false;
        }

        vfxTimer -= Time.deltaTime;
        if (vfxTimer <= 0)
        {
            if (animator != null)
            {
                animator.SetTrigger("Attack");
            }
            //The AttackPose also needs to instantiate the hit_VFX
            //without the need of a Vfx_Timer under the static updater
            InstantiateVfx(vfx_go, vfxHoldingLocation);
            // The hit effect uses the current target, and InstantiateVfx logs and skips it when
            // there is none.
            InstantiateVfx(vfx_hitGo, targetHitLocation);
        }
        return true;
    }
    #endregion
    #region VFX Methods
    /// <summary>
    /// A list to save a persistent references of our VFX instantitated.
    /// Destroy such vfx will be local to this class and it's events.
    /// Not to be confused with PooledGameObject.cs, where in such class
    /// holds inactive gameobjects that could be active and don't know when to
    /// disable themselves.
    /// </summary>
    private IList<GameObject> instantiatedParticles = new List<GameObject>();

    /// <summary>
    /// Helper to instantiate VFX_GO prefabs with a GameObject reference and a Transform that it will instantiate it onto.
    /// </summary>
    /// <param name="vfx_go">The VFX GameObject being used</param>
    /// <param name="trans">The Transform the vfx_go will be a parent of.</param>
    private void InstantiateVfx(GameObject vfx_go, Transform trans)
    {
        if (trans == null)
        {
            // With no parent transform the effect is skipped instead of being created at the world
            // origin.
            Log.Error("{0} Transform = null!", trans);
            return;
        }

        try
        {
            var clonedParticle = Instantiate(vfx_go);
            clonedParticle.transform.SetParent(trans);
            clonedParticle.transform.localPosition = Vector3.zero;
            clonedParticle.transform.localEulerAngles = Vector3.zero;
            // Spawned effects are tracked so ResetPawn can destroy them, since they do not remove
            // themselves.
            instantiatedParticles.Add(clonedParticle);
        }
        catch (System.Exception e)
        {
            Log.Error(e.ToString());
        }
    }
    #endregion

    private void DefeatShaderTransition(float timer)
    {
        // If this is a monster we need to change the alpha using the shader so it work with our gl states
        if (isMonster)
        {
            // Set the shader to use to allow for alpha chaneel
            if (meshMaterial.shader != shaderAlpha)
            {
                meshMaterial.shader = shaderAlpha;
            }

            // Alpha follows the fade timer directly, going from FadeLength down to zero.
            materialPropertyBlock.SetFloat("_Alpha", timer);

            if (meshRenderer != null)
            {
                meshRenderer.SetPropertyBlock(materialPropertyBlock);
            }

            return;
        }

        // If the monster fades white quickly shadders to our "result" texture and remains there until disabled
        if (timer >= 0.25f)
        {
            if (meshMaterial.shader != shaderIntensity)
            {
                meshMaterial.shader = shaderIntensity;
            }

            if (timer <= 0.25f)
            {
                materialPropertyBlock.SetFloat("_Intensity", 0.25f);
            }
            else
            {
                materialPropertyBlock.SetFloat("_Intensity", timer);
            }

            if (meshRenderer != null)
            {
                meshRenderer.SetPropertyBlock(materialPropertyBlock);
            }
        }
    }

    #region Reset
    /// <summary>
    /// Resets all the pawns properties.
    /// </summary>
    public void Reset()
    {
        // Restores full alpha and intensity and the original shader, undoing the defeat fade.
        if (materialPropertyBlock != null)
        {
            materialPropertyBlock.SetFloat("_Alpha", 1);
            materialPropertyBlock.SetFloat("_Intensity", 1);
            if (meshRenderer != null)
            {
                meshRenderer.SetPropertyBlock(materialPropertyBlock);
            }
        }

        // Clear the Shader
        if (null != originalShader)
        {
            meshMaterial.shader = originalShader;
        }
    }
    #endregion
    
    #region Fields
    /// <summary>
    /// The current pose the monster is in
    /// </summary>
    // Pose Manager system
    public enum PawnPose
    {
        Idle,
        Combat,
        Attack,
        Defeat,
        Victory
    }

    /// <summary>
    /// Gameobject that controls the monster's shadow
    /// </summary>
    [SerializeField]
    private GameObject blobShadow;
    #endregion
}
