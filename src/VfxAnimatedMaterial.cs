/*
 * While a particle effect object is active, drives float material properties on a renderer from
 * animation curves, pairing each property name with the curve at the same index. The timer runs
 * from zero up to the particle system's duration, which is read once in Awake, and then starts
 * again. Values are applied through a MaterialPropertyBlock.
 */
using UnityEngine;
using Turbine.Logging;

public class VfxAnimatedMaterial : MonoBehaviour {

    [SerializeField] GameObject m_vfxObject;
    [SerializeField] public Renderer m_gameObjectRenderer;
    [SerializeField] public string[] m_Properities;
    [SerializeField] AnimationCurve[] m_AnimMat;

    MaterialPropertyBlock materialPropertyBlock;
    float vfxTimer;
    float tempTimer;

    void Awake() {
        materialPropertyBlock = new MaterialPropertyBlock();
        vfxTimer = m_vfxObject.GetComponent<ParticleSystem>().main.duration;
        tempTimer = 0;
    }
    
    // Update is called once per frame
    void Update() {
        
        if(materialPropertyBlock == null){
            materialPropertyBlock =  new MaterialPropertyBlock();
        }

        // When the counts differ, nothing is applied and an error is logged every frame.
        if (m_Properities.Length == m_AnimMat.Length) {
            if (m_vfxObject.activeSelf) {
                // The timer only advances while the effect object is active, so after reactivation
                // the curves continue from where they stopped.
                tempTimer += Time.deltaTime;
                if (tempTimer <= vfxTimer) {
                    for (int i = 0; i < m_AnimMat.Length; i++) {
                        materialPropertyBlock.SetFloat(m_Properities[i], m_AnimMat[i].Evaluate(tempTimer));
                        m_gameObjectRenderer.SetPropertyBlock(materialPropertyBlock);
                    }
                } else {
                    // On wrap the timer resets and no values are set in that frame.
                    tempTimer = 0;
                }
            }
        }else {
            LogManager.GetLogger<VfxAnimatedMaterial>().Error("UnEqual number of properties and Animation Properties!");
        }
    }

    
}
