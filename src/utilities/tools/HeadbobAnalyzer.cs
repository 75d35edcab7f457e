#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;

using com.drarezo.utilities.extensions;

namespace com.drarezo.utilities.tools
{
    public class HeadbobAnalyzer : MonoBehaviour
    {
        public Transform TargetHeadCamera;
        public int FramesToAnalyze = 105;
        public int LoopingLength = 35;
        public int BlendRangeRadius = 10;
        public string ExportFileName = "Headbob";

        private int AnalyzedFrames = 0;
        private Vector3[] Position;
        private Quaternion[] Rotation;


        private void Start()
        {
            Application.targetFrameRate = 30;
            Position = new Vector3[FramesToAnalyze + BlendRangeRadius];
            Rotation = new Quaternion[FramesToAnalyze + BlendRangeRadius];
        }

        private void Update()
        {
            int Length = FramesToAnalyze + BlendRangeRadius;
            if (AnalyzedFrames < Length)
            {
                Position[AnalyzedFrames] = TargetHeadCamera.position;
                Rotation[AnalyzedFrames] = TargetHeadCamera.rotation;
                AnalyzedFrames++;
                if (AnalyzedFrames == Length)
                    MakeAnimation(Position, Rotation);
            }
        }

        private void MakeAnimation(Vector3[] rawPosition, Quaternion[] rawRotation)
        {
            Debug.LogFormat("Analyzed {0}/{1} Frames", rawPosition.Length, rawRotation.Length);

            Vector3[] trimmedPosition = rawPosition.SubArray(FramesToAnalyze - LoopingLength - BlendRangeRadius, LoopingLength + BlendRangeRadius);
            Quaternion[] trimmedRotation = rawRotation.SubArray(FramesToAnalyze - LoopingLength - BlendRangeRadius, LoopingLength + BlendRangeRadius);

            AnimationClip clip = new AnimationClip();
            
            Vector3 startPos = trimmedPosition[0];
            Vector3 endPos = trimmedPosition[LoopingLength-1];
            Keyframe[] keysX = new Keyframe[LoopingLength + BlendRangeRadius];
            Keyframe[] keysY = new Keyframe[LoopingLength + BlendRangeRadius];
            Keyframe[] keysZ = new Keyframe[LoopingLength + BlendRangeRadius]; 
            Keyframe[] keysR_X = new Keyframe[LoopingLength + BlendRangeRadius];
            Keyframe[] keysR_Y = new Keyframe[LoopingLength + BlendRangeRadius];
            Keyframe[] keysR_Z = new Keyframe[LoopingLength + BlendRangeRadius];

            // Calculate pure head movement vectors
            for (int keyIndex = 0; keyIndex < LoopingLength + BlendRangeRadius; keyIndex++)
            {
                // Find cursor position
                Vector3 cursorPos = startPos*(LoopingLength - 1 - keyIndex) / (LoopingLength - 1) + endPos*(keyIndex) / (LoopingLength - 1);
                trimmedPosition[keyIndex] = trimmedPosition[keyIndex]- cursorPos;
            }

            // Blend loop ends
            for (int keyIndex = 0; keyIndex < BlendRangeRadius; keyIndex++)
            {
                // Blend
                float blendRatio = (float)(keyIndex) / Mathf.Max(BlendRangeRadius-1, 1);
                trimmedPosition[keyIndex] = Vector3.Lerp(trimmedPosition[keyIndex], trimmedPosition[LoopingLength + keyIndex], 1 - blendRatio);
                trimmedRotation[keyIndex] = Quaternion.Lerp(trimmedRotation[keyIndex], trimmedRotation[LoopingLength + keyIndex], 1 - blendRatio);
            }

            Vector3 eulerOld = trimmedRotation[0].eulerAngles;
            // Generate KeyFrames
            for (int keyIndex = 0; keyIndex < LoopingLength + BlendRangeRadius; keyIndex++)
            {
                // Find cursor position
                Vector3 cursorPos = startPos*(LoopingLength - 1 - keyIndex) / (LoopingLength - 1) + endPos*(keyIndex) / (LoopingLength - 1);

                int actualKeyIndex = keyIndex;
                Debug.LogFormat("Processing frame: {0}", keyIndex);

                keysX[keyIndex] = new Keyframe(keyIndex / 30.0f, trimmedPosition[actualKeyIndex].x);
                keysY[keyIndex] = new Keyframe(keyIndex / 30.0f, trimmedPosition[actualKeyIndex].y);
                keysZ[keyIndex] = new Keyframe(keyIndex / 30.0f, trimmedPosition[actualKeyIndex].z);

                Vector3 rotationEulerCurrent = trimmedRotation[actualKeyIndex].eulerAngles;
                Vector3 rotationEulerTarget = new Vector3(
                    NearestAngle(rotationEulerCurrent.x, eulerOld.x),
                    NearestAngle(rotationEulerCurrent.y, eulerOld.y),
                    NearestAngle(rotationEulerCurrent.z, eulerOld.z)
                );

                keysR_X[keyIndex] = new Keyframe(keyIndex / 30.0f, rotationEulerTarget.x);
                keysR_Y[keyIndex] = new Keyframe(keyIndex / 30.0f, rotationEulerTarget.y);
                keysR_Z[keyIndex] = new Keyframe(keyIndex / 30.0f, rotationEulerTarget.z);

                eulerOld = rotationEulerTarget;
            }

            AnimationCurve curveX = Smoothen(new AnimationCurve(keysX.SubArray(0, LoopingLength)));
            AnimationCurve curveY = Smoothen(new AnimationCurve(keysY.SubArray(0, LoopingLength)));
            AnimationCurve curveZ = Smoothen(new AnimationCurve(keysZ.SubArray(0, LoopingLength)));
            AnimationCurve curveR_X = Smoothen(new AnimationCurve(keysR_X.SubArray(0, LoopingLength)));
            AnimationCurve curveR_Y = Smoothen(new AnimationCurve(keysR_Y.SubArray(0, LoopingLength)));
            AnimationCurve curveR_Z = Smoothen(new AnimationCurve(keysR_Z.SubArray(0, LoopingLength)));

            clip.SetCurve(string.Empty, typeof(Transform), "m_LocalPosition.x", curveX);
            clip.SetCurve(string.Empty, typeof(Transform), "m_LocalPosition.y", curveY);
            clip.SetCurve(string.Empty, typeof(Transform), "m_LocalPosition.z", curveZ);
            clip.SetCurve(string.Empty, typeof(Transform), "localEulerAnglesRaw.x", curveR_X);
            clip.SetCurve(string.Empty, typeof(Transform), "localEulerAnglesRaw.y", curveR_Y);
            clip.SetCurve(string.Empty, typeof(Transform), "localEulerAnglesRaw.z", curveR_Z);

#if UNITY_EDITOR
            // Save animation clip
            AssetDatabase.CreateAsset(clip, GetCurrentDirectory() + "/" + ExportFileName + ".anim");
            // Save new controller...
            AssetDatabase.CreateAsset(UnityEditor.Animations.AnimatorController.CreateAnimatorControllerAtPath(GetCurrentDirectory() + "/" + ExportFileName + ".controller"), GetCurrentDirectory() + "/" + ExportFileName + ".controller");
#else
            Debug.LogError("Cannot export animation since its not Editor mode");
#endif

        }

        private AnimationCurve Smoothen(AnimationCurve animationCurve)
        {
            return animationCurve;
        }

        private float NearestAngle(float r2, float r1)
        {
            float diff = r1 - r2;
            if (diff > 180)
                return r2 + 360;
            if (diff < -180)
                return r2 - 360;
            return r2;
        }
        
#if UNITY_EDITOR
        public static string GetCurrentDirectory()
        {
            foreach (var v in AssetDatabase.GetAllAssetPaths())
            {
                if (v.ToLower().Contains("startspot.unity"))
                {
                    return "Assets/Art/third_Party/Poltergeist/Animation/Clips/UnityClips";
                }
            }
            return "";
        }
#endif
    }
}
