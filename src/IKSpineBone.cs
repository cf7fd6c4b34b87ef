using UnityEngine;

/// <summary>
/// IK Spine Bone used by the look at chain IK system. This a a system to create 
/// IK Limb movement during idle fiddles or key animations.
/// </summary>
[System.Serializable]
public class IKSpineBone {

    /// <summary>The bones the spine controlls</summary>
    public Transform m_Bone;
    
    /// <summary>How much of the look at rotation this bone takes</summary>
    public float m_DistributionWeight;
    
    /// <summary>Which way is teh model facing mainly</summary>
    public Vector3 m_aimAxis;
}
