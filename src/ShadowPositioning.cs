/*
 * Keeps a blob shadow projector above the character's feet. It looks up the ankle bones once the
 * character has loaded and its shape is no longer dirty, retrying each frame until both are found.
 */
using TORLAVAN.UMA;
using UnityEngine;

public class ShadowPositioning : MonoBehaviour
{
    [SerializeField]
    private Projector blobShadowProjector;
    [SerializeField]
    private UMACharacterController characterController;

    private Transform leftFoot;
    private Transform rightFoot;

    public void Update()
    {
        if ((leftFoot == null) || (rightFoot == null))
        {
            InitialiseRig();
            return;
        }

        // The shadow sits at the midpoint of the ankles, 0.35 ahead along the root's forward and 4
        // up: ankles at (0,0,0) and (0.2,0,0) facing +z give (0.1,4,0.35).
        blobShadowProjector.transform.position = (leftFoot.position + rightFoot.position) / 2.0f +
                                                 characterController.umaData.umaRoot.transform.forward * 0.35f +
                                                 Vector3.up * 4f;
    }

    private void InitialiseRig()
    {
        if (characterController.HasCharacterLoaded && !characterController.umaData.isShapeDirty)
        {
            leftFoot = characterController.umaData.GetBoneGameObject("UMA_Rig_SH_lAnkleJ").transform;
            rightFoot = characterController.umaData.GetBoneGameObject("UMA_Rig_SH_rAnkleJ").transform;
        }
    }
}
