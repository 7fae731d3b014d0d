/*
 * Turns the DNA values in UMADnaStandard into bone scales and position offsets on a UMA skeleton.
 * The converter's constructor registers UpdateUMAClayDudeDNABones as its apply action, together
 * with the DNA type it reads. Most values map as 1 + (value - 0.5) * coefficient, so the default
 * of 0.5 leaves a bone at factor 1. Several child factors are divided by a parent's factor. Every
 * position is read from the skeleton before any SetScale or SetPosition call and then written back
 * with an offset added. UMADnaStandard holds the values and can copy itself field by field.
 */
using System;
using UMA;
using UnityEngine;

namespace TORLAVAN.UMA.Race
{
    public class StandardDNAConverterBehaviour : DnaConverterBehaviour
    {
        /// <summary>
        /// Binding the delegate and the DNA type here means the conversion is wired up as soon as
        /// the component is created.
        /// </summary>
        public StandardDNAConverterBehaviour()
        {
            ApplyDnaAction = UpdateUMAClayDudeDNABones;
            DNAType = typeof(UMADnaStandard);
        }

        public static void UpdateUMAClayDudeDNABones(UMAData umaData, UMASkeleton skeleton)
        {
            UMADnaStandard dna = umaData.GetDna<UMADnaStandard>();

            //This sets the proportions on the skeleton bones.

            //constants
            const float HEIGHT_COEFFICIENT = 0.6f;
            // Each coefficient sets how far a value moves its factor away from 1. Example: height
            // 1.0 gives adjustScale = 1 + 0.5 * 0.6 = 1.3, and height 0.0 gives 0.7.
            const float ARM_LENGTH_COEFFICIENT = 0.5f;
            const float ARM_WIDTH_COEFFICIENT = 0.75f;
            const float HANDS_COEFFICIENT = 0.5f;
            const float HIPS_WIDTH_COEFFICIENT = 0.09f;
            const float LEGS_LENGTH_COEFFICIENT = 0.6f;
            const float LEGS_WIDTH_COEFFICIENT = 0.75f;
            const float FEET_COEFFICIENT = 0.5f;
            const float BODY_LENGTH_COEFFICIENT = 0.4f;
            const float CHEST_COEFFICIENT = 1f;
            const float BELLY_COEFFICIENT = 1f;
            const float HEAD_COEFFICIENT = 0.2f;
            const float FACE_LENGTH_COEFFICIENT = 0.4f;
            const float JAW_COEFFICIENT = 0.8f;

            //overall Scale            
            float adjustScale = (1f + (dna.height - 0.5f) * HEIGHT_COEFFICIENT);

            // Example: legLength 0.8 gives 1 + 0.3 * 0.6 = 1.18. This factor drives the hip scale,
            // the thigh and foot divisors, and the root lift.
            float adjustLegs = (1f + (dna.legLength - 0.5f) * LEGS_LENGTH_COEFFICIENT);

            //hips
            float hipsOffsetX = (dna.hipWidth - 0.5f) * HIPS_WIDTH_COEFFICIENT;
            // The offset is subtracted on the left and added on the right, so the hips spread or
            // narrow symmetrically. Example: hipWidth 1.0 moves each hip 0.045 outward.
            var lHipJPosition = skeleton.GetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_lHipJ")) + new Vector3(-hipsOffsetX, 0, 0);
            var rHipJPosition = skeleton.GetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_rHipJ")) + new Vector3(hipsOffsetX, 0, 0);

            //legs
            float adjustThigh = 1f / adjustLegs * (1 + (dna.legWidth - 0.5f) * LEGS_WIDTH_COEFFICIENT);
            // Dividing by adjustLegs cancels the leg-length factor wherever the hip scale carries
            // down to these bones. Example: legLength 0.5 and feetSize 1.0 give adjustFoot 1.25.
            float adjustFoot = 1f / adjustLegs * (1 + (dna.feetSize - 0.5f) * FEET_COEFFICIENT);


            //body
            float bodyLengthScale = 1f + (dna.bodyLength - 0.5f) * BODY_LENGTH_COEFFICIENT;
            // chestSize feeds both the Spine01J scale and the neck divisor. shoulderSize uses the
            // same DNA value at a quarter of the strength.
            float chestSize = 1f + (dna.chestSize - 0.5f) * CHEST_COEFFICIENT;
            float shoulderSize = 1f + (dna.chestSize - 0.5f) * 0.25f;
            // The spine rises with body length and drops slightly as the chest grows. Example:
            // bodyLength 1.0 and chestSize 0.5 give (1.2 - 1) * 0.6 - 0 = 0.12.
            float spineOffsetValue = (bodyLengthScale - 1f) * 0.6f - (chestSize - 1f) * 0.125f;

            // Shoulders shift on X by an eighth of the spine offset, with opposite signs left and
            // right.
            float adjustShoulderX = spineOffsetValue * 0.125f;
            var spine01JPosition = skeleton.GetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_Spine01J")) + new Vector3(0, spineOffsetValue, 0);
            var lAdjustShoulderPosition = skeleton.GetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_lAdjustShoulder")) + new Vector3(adjustShoulderX, 0, 0);
            var rAdjustShoulderPosition = skeleton.GetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_rAdjustShoulder")) + new Vector3(-adjustShoulderX, 0, 0);
            // Neck01J is scaled by the reciprocal of the chest factor. Example: chestSize 1.0
            // gives 1.5 and 1/1.5 ≈ 0.667.
            float adjustClavicle = 1f / chestSize;

            //neck            
            float headScale = 1f + (dna.chestSize - 0.5f) * CHEST_COEFFICIENT * 0.8f;

            // adjustNeckY moves HeadJ, and half of it, adjustHeadY, moves AdjustNeck. Both follow
            // the same body-length-minus-chest pattern as the spine, at smaller weights.
            float adjustNeckY = (bodyLengthScale - 1f) * 0.08f - (chestSize - 1f) * 0.04f;
            float adjustHeadY = adjustNeckY * 0.5f;
            var headJPosition = skeleton.GetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_HeadJ")) + new Vector3(0, adjustNeckY, 0);
            var adjustNeckPosition = skeleton.GetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_AdjustNeck")) + new Vector3(0, adjustHeadY, 0);

            //belly
            float bellyWidthFinalScale = 1f + (dna.bellySize - 0.5f) * BELLY_COEFFICIENT;
            // The belly scale on the lower back uses a quarter of the belly coefficient. The
            // full-strength value goes to AdjustBelly.
            float bellyScale = 1f + (dna.bellySize - 0.5f) * BELLY_COEFFICIENT * 0.25f;
            float lowerSpineScale = 1f + (dna.bodyLength - 0.5f) * BODY_LENGTH_COEFFICIENT * 0.5f;
            // Hip width also widens the lower back on X. Example: hipWidth 1.0 adds 0.045 * 4 =
            // 0.18.
            var lowerSpineScaleVector = new Vector3(bellyScale + hipsOffsetX * 4, lowerSpineScale, bellyScale);

            //arms
            float upperArmLength = 1f + (dna.armLength - 0.5f) * ARM_LENGTH_COEFFICIENT;
            // Shoulder joints scale by arm length divided by the chest factor. Example: armLength
            // 1.0 and chestSize 0.5 give 1.25.
            float adjustShoulderClavicle = 1f / chestSize * upperArmLength;
            float upperArmWidth = 1f / upperArmLength * (1f + (dna.armWidth - 0.5f) * ARM_WIDTH_COEFFICIENT);
            // Arm width and hand size are both divided by the arm-length factor, the same pattern
            // the legs and feet use.
            float adjustHand = 1f / upperArmLength * (1f + (dna.handsSize - 0.5f) * HANDS_COEFFICIENT);

            //head
            float headSize = 1f + (dna.headSize - 0.5f) * HEAD_COEFFICIENT;
            // This reduces to (faceLength - 0.5) * 0.1. Example: faceLength 1.0 moves
            // AdjustUpperHead by -0.05 on X.
            float adjustUpperHeadValue = (1f + (dna.faceLength - 0.5f) * FACE_LENGTH_COEFFICIENT - 1f) * 0.25f;
            var adjustUpperHeadPosition = skeleton.GetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_AdjustUpperHead")) + new Vector3(-adjustUpperHeadValue, 0, 0);

            //jaw
            float jawSize = 1f + (dna.JawSize - 0.5f) * JAW_COEFFICIENT;
            // The jaw changes width on X only; the other two axes stay at 1.
            var adjustLowerHead = new Vector3(jawSize, 1f, 1f);

            //issues
            const float hipsHeigtOffset = 0.65f;

            //heightscale
            float heightOffsetValue = (adjustLegs - 1) * hipsHeigtOffset + (dna.feetSize - 0.5f) * 0.125f;


            skeleton.SetScale(UMASkeleton.StringToHash("Global"), new Vector3(adjustScale, adjustScale, adjustScale));
            // Lifts the root by the extra leg length weighted by hipsHeigtOffset, plus a feet
            // term. Example: legLength 0.8 and feetSize 0.5 give 0.18 * 0.65 = 0.117.
            skeleton.SetPosition(UMASkeleton.StringToHash("Position"), new Vector3(0, heightOffsetValue, 0));

            //adjust completely knees and ankles to the desired proportions
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_lHipJ"), new Vector3(adjustLegs, adjustLegs, adjustLegs));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_rHipJ"), new Vector3(adjustLegs, adjustLegs, adjustLegs));
            // The hip positions were captured before any write in this method and already include
            // the width offset.
            skeleton.SetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_lHipJ"), lHipJPosition);
            skeleton.SetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_rHipJ"), rHipJPosition);
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_lAnkleJ"), new Vector3(adjustFoot, adjustFoot, adjustFoot));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_rAnkleJ"), new Vector3(adjustFoot, adjustFoot, adjustFoot));

            //adjust shins to the desired proportions
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_rAdjustThigh"), new Vector3(1f, adjustThigh, adjustThigh));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_lAdjustThigh"), new Vector3(1f, adjustThigh, adjustThigh));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_rAdjustShin"), new Vector3(adjustThigh, 1f, adjustThigh));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_lAdjustShin"), new Vector3(adjustThigh, 1f, adjustThigh));

            //setup spine and neck
            skeleton.SetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_Spine01J"), spine01JPosition);
            // Spine01J is both moved by the body-length offset and scaled uniformly by the chest
            // factor.
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_Spine01J"), new Vector3(chestSize, chestSize, chestSize));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_Neck01J"), new Vector3(adjustClavicle, adjustClavicle, adjustClavicle));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_AdjustNeck"), new Vector3(headScale, headScale, headScale));
            skeleton.SetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_AdjustNeck"), adjustNeckPosition);
            skeleton.SetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_HeadJ"), headJPosition);

            //setup head
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_HeadJ"), new Vector3(headSize, headSize, headSize));
            skeleton.SetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_AdjustUpperHead"), adjustUpperHeadPosition);
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_AdjustLowerHead"), adjustLowerHead);

            //arms
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_lShoulderJ"), new Vector3(adjustShoulderClavicle, adjustShoulderClavicle, adjustShoulderClavicle));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_rShoulderJ"), new Vector3(adjustShoulderClavicle, adjustShoulderClavicle, adjustShoulderClavicle));
            skeleton.SetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_lAdjustShoulder"), lAdjustShoulderPosition);
            skeleton.SetPosition(UMASkeleton.StringToHash("UMA_Rig_SH_rAdjustShoulder"), rAdjustShoulderPosition);
            // Only the Y axis of the shoulder adjusters follows chest size.
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_lAdjustShoulder"), new Vector3(1f, shoulderSize, 1));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_rAdjustShoulder"), new Vector3(1f, shoulderSize, 1));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_lWristJ"), new Vector3(adjustHand, adjustHand, adjustHand));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_rWristJ"), new Vector3(adjustHand, adjustHand, adjustHand));
            // Upper arms and forearms share one width factor, applied on Y and Z with X kept at 1.
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_lAdjustUpperArm"), new Vector3(1f, upperArmWidth, upperArmWidth));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_rAdjustUpperArm"), new Vector3(1f, upperArmWidth, upperArmWidth));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_lAdjustForearm"), new Vector3(1f, upperArmWidth, upperArmWidth));
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_rAdjustForearm"), new Vector3(1f, upperArmWidth, upperArmWidth));

            //belly
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_AdjustLowerBack"), lowerSpineScaleVector);
            // The belly bone scales uniformly by the full-strength belly factor.
            skeleton.SetScale(UMASkeleton.StringToHash("UMA_Rig_SH_AdjustBelly"), new Vector3(bellyWidthFinalScale, bellyWidthFinalScale, bellyWidthFinalScale));
        }
    }

    /// <summary>
    /// Serializable holder for the DNA values. Each field defaults to 0.5, the neutral point of the
    /// converter's mapping.
    /// </summary>
    [Serializable]
    public class UMADnaStandard : UMADna
    {
        public float height = 0.5f;

        public float armLength = 0.5f;
        public float armWidth = 0.5f;
        public float handsSize = 0.5f;

        public float hipWidth = 0.5f;
        public float legLength = 0.5f;
        public float legWidth = 0.5f;
        public float feetSize = 0.5f;

        public float bodyLength = 0.5f;
        public float breastSize = 0.5f;
        public float chestSize = 0.5f;
        public float bellySize = 0.5f;

        public float headSize = 0.5f;
        public float faceLength = 0.5f;
        public float JawSize = 0.5f;

        /// <summary>
        /// Copies each of the fifteen fields declared here into a new instance. Nothing else is set
        /// on the copy.
        /// </summary>
        public UMADnaStandard Clone()
        {
            UMADnaStandard clone = new UMADnaStandard();
            
            clone.height = height;

            clone.armLength = armLength;
            clone.armWidth = armWidth;
            clone.handsSize = handsSize;

            clone.hipWidth = hipWidth;
            clone.legLength = legLength;
            clone.legWidth = legWidth;
            clone.feetSize = feetSize;

            clone.bodyLength = bodyLength;
            clone.breastSize = breastSize;
            clone.chestSize = chestSize;
            clone.bellySize = bellySize;

            clone.headSize = headSize;
            clone.faceLength = faceLength;
            clone.JawSize = JawSize;

            return clone;
        }
    }
}
