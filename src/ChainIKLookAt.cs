using UnityEngine;

/// <summary>
/// Chain IK Look at. Works by looping though an array of bones to move gradually. this
/// is so that the spine of our models bend in a natural way.
/// 
/// Arm movement is added to the look at if the arms are referenced.
/// </summary>

public class ChainIKLookAt : MonoBehaviour {
    #region Public Member Variables

    [SerializeField]
    private float m_BlendSpeed = 1.0f;
    [SerializeField]
    private Vector3 m_TargetConstraints = Vector3.zero;

    /// <summary>Cam in the scene to do the Raycast against</summary>
    public Camera m_RaycastCam;
    #endregion

    #region Private Variables

    /// <summary>Array IKSpineBones to move (Chain IK)</summary>
    [SerializeField]
    private IKSpineBone[] m_Spine;

    [SerializeField]
    private IKLimb m_LeftArm;

    [SerializeField]
    private IKLimb m_RightArm;

    [SerializeField]
    private bool RightArm;
    [SerializeField]
    private bool LeftArm;
    
    /// <summary>The target we are looking at interpolated from target poz</summary>
    [SerializeField]
    private Transform m_TransformTarget;

    /// <summary>For setting IK on and off</summary>
    [SerializeField]
    private bool m_IK;

    /// <summary>IK bend amount</summary>
    [SerializeField]
    private float m_Weight;

    /// <summary>For mirroring the mouse X position when the screen is flipped</summary>
    [SerializeField]
    private bool m_ScreenFlipX;

    /// <summary>the localPosition of the left wrist 
    /// to be restored after we have added the IK movement
    /// so that we can paste animations on top of the IK idle look at</summary>
    private Vector3 l_wristPos;

    /// <summary>the rothation of the left wrist 
    /// to be restored after we have added the IK movement
    /// so that we can paste animations on top of the IK idle look at</summary>
    private Quaternion l_wristRot;

    /// <summary>the localPosition of the right wrist 
    /// to be restored after we have added the IK movement
    /// so that we can paste animations on top of the IK idle look at</summary>
    private Vector3 r_wristPos;

    /// <summary>the rothation of the rigt wrist 
    /// to be restored after we have added the IK movement
    /// so that we can paste animations on top of the IK idle look at</summary>
    private Quaternion r_wristRot;

    /// <summary>Target position</summary> 
    private Vector3 m_TargetPos;

    /// <summary>Animator to reset fiddles if interupted externaly</summary>
    private Animator m_Animator;
    #endregion

    private void OnDrawGizmosSelected() {

        if (m_Spine.Length == 0)
            return;

        GL.Clear(true, false, Color.black); 

        Gizmos.color = Color.cyan; 
        for (int i = 0; i < m_Spine.Length; i++) {
            Gizmos.DrawSphere(m_Spine[i].m_Bone.position, 0.005f);
        }
    }

    void OnDrawGizmos() {

        if (m_TransformTarget != null && m_Spine.Length > 0) {
            Gizmos.color = new Color(0, 0, 1, .5f);
            Gizmos.DrawCube(m_TransformTarget.position, new Vector3(0.01f, 0.01f, 0.01f));
            Gizmos.DrawLine(m_Spine[m_Spine.Length - 1].m_Bone.position, m_TransformTarget.position);
        }
    }

    void Start() {
        // Requires m_TransformTarget. The goal starts at the target's current spot, so nothing
        // moves until LookAtMousePos sets a new goal.
        m_TargetPos = m_TransformTarget.position;
        m_Animator = GetComponent<Animator>();
    }

    public void LookAtMousePos() {

        m_IK = true;
        // Interrupts any running fidget so it does not fight the look-at.
        m_Animator.SetTrigger("InteruptFidget");

		// Reset pos of the trigger tracker;
		Vector3 m_TriggerTrackingPos = Vector3.zero; 

		if (m_ScreenFlipX) {
			// Mirrors horizontally. For example, x = 100 on a screen 1920 wide becomes 1820.
			m_TriggerTrackingPos = new Vector3(Screen.width - Input.mousePosition.x, Input.mousePosition.y, m_TargetConstraints.z);
		} else  {
			m_TriggerTrackingPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, m_TargetConstraints.z);
		}

        Vector3 rayPoint = m_RaycastCam.ScreenToWorldPoint(m_TriggerTrackingPos);
        // Each axis of the world point is scaled by its constraint: 0 pins that axis to 0, and 1
        // keeps it. z is also the camera distance passed to ScreenToWorldPoint.
        rayPoint = new Vector3(rayPoint.x * m_TargetConstraints.x, rayPoint.y * m_TargetConstraints.y, rayPoint.z * m_TargetConstraints.z);
        m_TargetPos = rayPoint;
    }

    /// <summary>
    /// 0 blends the IK out. Any other value blends it in.
    /// </summary>
    public void BlendIK(int value) {
        if (value == 0) {
            m_IK = false;
        } else {
            m_IK = true;
        }
    }

    void LateUpdate() {

        // Eases toward m_TargetPos. With m_BlendSpeed at 1 and 60 fps, the target covers about
        // 1/60 of the remaining gap each frame.
        m_TransformTarget.position = Vector3.Lerp(m_TransformTarget.position, m_TargetPos, Time.deltaTime * m_BlendSpeed);
        
        if (m_IK) {
            // Blends in four times slower than it blends out.
            m_Weight = Mathf.Lerp(m_Weight, 1, Time.deltaTime * m_BlendSpeed * 0.25f);
        } else {
            m_Weight = Mathf.Lerp(m_Weight, 0, Time.deltaTime * m_BlendSpeed);
        }

        // The blend out only approaches zero. It reaches exactly 0 once the clamped factor hits 1
        // or the value underflows, and until then the IK still applies at a tiny weight.
        if (m_Weight == 0)
            return;

        // Wrist poses are taken from the animated pose before the spine turns, because turning the
        // spine moves the wrists. The arms are pulled back to these poses afterwards.
        if (RightArm) {
            //Store because we overwrite the inTransform to get the spine to lokk at the target
            r_wristPos = m_RightArm.m_EndBone.position;
            r_wristRot = m_RightArm.m_EndBone.rotation;
        }

        if (LeftArm) {
            //Store because we overwrite the inTransform to get the spine to lokk at the target
            l_wristPos = m_LeftArm.m_EndBone.position;
            l_wristRot = m_LeftArm.m_EndBone.rotation;
        }

        // Each bone takes m_Weight times m_DistributionWeight of the world rotation that would aim
        // it at the target. Each bone is aimed from where it sits after the earlier bones in the
        // array have turned.
        for (int i = 0; i < m_Spine.Length; i++) {

            Quaternion fromTo = Quaternion.FromToRotation(m_Spine[i].m_Bone.rotation * m_Spine[i].m_aimAxis, m_TransformTarget.position - m_Spine[i].m_Bone.position);
            m_Spine[i].m_Bone.rotation = Quaternion.Lerp(Quaternion.identity, fromTo, m_Weight * m_Spine[i].m_DistributionWeight) * m_Spine[i].m_Bone.rotation; 
        }

        if (RightArm) {
            ApplyArmIK(m_RightArm, r_wristPos, r_wristRot);
        }

        if (LeftArm) {
            ApplyArmIK(m_LeftArm, l_wristPos, l_wristRot);
        }
    }

    /// <summary>
    /// The hinge aims at the stored wrist position, then the root aims at the hinge, then the wrist
    /// is put back exactly. Both turns use the limb's single aim axis.
    /// </summary>
    void ApplyArmIK(IKLimb limb, Vector3 targetPos, Quaternion targetRot) {
        //Hinge bone
        Quaternion fromToLimb = Quaternion.FromToRotation(limb.m_HingeBone.rotation * limb.m_aimAxis, targetPos - limb.m_HingeBone.position);
        limb.m_HingeBone.rotation = Quaternion.Lerp(Quaternion.identity, fromToLimb, m_Weight) * limb.m_HingeBone.rotation; 
        
        //Root Bone
        Quaternion fromToRoot = Quaternion.FromToRotation(limb.m_RootBone.rotation * limb.m_aimAxis, limb.m_HingeBone.position - limb.m_RootBone.position);
        limb.m_RootBone.rotation = Quaternion.Lerp(Quaternion.identity, fromToRoot, m_Weight) * limb.m_RootBone.rotation;

        //End Effector / IK Target
        limb.m_EndBone.position = targetPos;

        // Lands halfway between the stored wrist rotation and the current one, whatever m_Weight
        // is.
        limb.m_EndBone.rotation = Quaternion.Lerp(targetRot, limb.m_EndBone.rotation, 0.5f);
    }

}
