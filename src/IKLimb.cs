using UnityEngine;

/// <summary>
/// IK Limb used by the look at chain IK system. This a a system to create 
/// IK Limb movement during idle fiddles or key animations.
/// </summary>
[System.Serializable]
public class IKLimb {
    /// <summary>The root bone of the limb, Eg Shoulder</summary>
    public Transform m_RootBone;
    /// <summary>The Hinge bone or the limb , Eg Elbow</summary>
    public Transform m_HingeBone;
    /// <summary>The end bone of the limb, Eg Fist</summary>
    public Transform m_EndBone;
    /// <summary>Which way is teh model facing mainly</summary>
    public Vector3 m_aimAxis;
}
