/*
 * Renders a 128x128 PNG portrait of the student's avatar and caches it under the student's id.
 * When asked, it also uploads that file as the user's avatar. CaptureSnapshot runs SpawnCharacter
 * as a coroutine on the caller's MonoBehaviour. That coroutine loads a clone of the stored recipe
 * into a temporary character, waits for its shape to settle, and then CreateSnapshot renders the
 * head. Every cache path is built from localPath, set once in the static constructor, as
 * "<userId>.png".
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using TORLAVAN.Model;
using TORLAVAN.UMA;
using TORLAVAN.Model.Data;


using JsonConvert = Newtonsoft.Json.JsonConvert;
using JObject = Newtonsoft.Json.Linq.JObject;
using JTokenType = Newtonsoft.Json.Linq.JTokenType;

namespace TORLAVAN.Student.View.Components
{
    /// <summary>
    /// This class is responsible for saving a snapshot of the avatar
    /// </summary>
    public static class AvatarSnapshotCreator
    {
        public const int AVATAR_SNAPSHOT_WIDTH = 128;
        public const int AVATAR_SNAPSHOT_HEIGHT = 128;
        public const string AVATAR_SNAPSHOT_PATH = "AvatarSnapshotCache";

        private static string localPath;

        /// <summary>
        /// Runs before first use of the class, so ApplicationProxy must be available at that time.
        /// </summary>
        static AvatarSnapshotCreator()
        {
            Debug.Log("AvatarSnapshotCreator ctor");
            localPath = Path.Combine(ApplicationProxy.instance.CacheDataPath, AVATAR_SNAPSHOT_PATH);
        }

        /// <summary>
        /// Returns the Coroutine as a YieldInstruction, so callers can yield on it. onComplete
        /// receives the PNG bytes when the capture ends.
        /// </summary>
        public static YieldInstruction CaptureSnapshot(bool storeAndUpload, MonoBehaviour couroutineContext, Action<byte[]> onComplete)
        {
            return couroutineContext.StartCoroutine(SpawnCharacter(storeAndUpload, onComplete));

        }

        private static IEnumerator SpawnCharacter(bool storeAndUpload, Action<byte[]> onComplete)
        {
            var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UMA/Prefabs/PrefabUMACharacterBlank"));
            // Places the temporary character far from the origin, at (1000, -1000, 1000).
            go.transform.position = new Vector3(1000.0f, -1000.0f, 1000.0f);
            var avatar = go.GetComponentInChildren<UMACharacterController>();

            // Loads a clone, so the temporary character never works on the stored recipe object.
            var recipe = StudentProxy.instance.AvatarRecipe.Clone();
            yield return avatar.LoadCharacter(recipe, false);

            // Checks once per frame and renders only after UMA has cleared the shape-dirty flag.
            while (avatar.umaData.isShapeDirty)
            {
                yield return null;
            }

            CreateSnapshot(avatar, storeAndUpload, onComplete);
        }

        public static string SaveSnapshotToCache(byte[] snapshot, string userId)
        {
            var filename = userId + ".png";
            var localPathAndFilename = Path.Combine(localPath, filename);


            FileSystemProxy.instance.WriteAllBytes(localPathAndFilename, snapshot);

            return localPathAndFilename;
        }

        public static bool CacheContainsSnapshot(string userId)
        {
            var filename = userId + ".png";
            return File.Exists(Path.Combine(localPath, filename));
        }

        public static byte[] LoadSnapshotFromCache(string userId)
        {
            var filename = userId + ".png";
            var localPathAndFilename = Path.Combine(localPath, filename);

            return FileSystemProxy.instance.ReadAllBytes(localPathAndFilename, FileSystemProxy.ErrorResponse.Ignore);
        }

        private static void CreateSnapshot(UMACharacterController umaCharacter, bool storeAndUpload, Action<byte[]> onComplete)
        {
            var umaData = umaCharacter.umaData;

            var cameraContainer = new GameObject("__SNAPSHOT_CAMERA__");

            // A 128x128 target with an 8-bit depth buffer and 4x multisampling.
            var tempRT = new RenderTexture(AVATAR_SNAPSHOT_WIDTH, AVATAR_SNAPSHOT_HEIGHT, (int)UnityEngine.Rendering.DepthBits.Depth8);
            tempRT.antiAliasing = 4;

            var camera = cameraContainer.AddComponent<Camera>();

            var neck01JGO = umaData.GetBoneGameObject("UMA_Rig_SH_Neck01J");
            var adjustUpperHeadGO = umaData.GetBoneGameObject("UMA_Rig_SH_AdjustUpperHead");

            // The neck-to-upper-head distance sizes the view. For example, a distance of 0.1 gives
            // an orthographic half-height of 0.1 and clip planes from -0.2 to 0.2.
            var dist = (neck01JGO.transform.position - adjustUpperHeadGO.transform.position).magnitude;

            camera.orthographic = true;
            camera.orthographicSize = dist;
            camera.nearClipPlane = -(dist * 2.0f);
            camera.farClipPlane = dist * 2.0f;

            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Color.clear;
            camera.useOcclusionCulling = false;
            camera.allowHDR = false;
            camera.targetTexture = tempRT;


            // Parenting to the head bone and pointing along its local -Z frames the face.
            camera.transform.SetParent(adjustUpperHeadGO.transform, true);
            camera.transform.localPosition = new Vector3(0.001f, -0.045f, 0.0f);
            camera.transform.localRotation = Quaternion.LookRotation(new Vector3(0.0f, 0.0f, -1.0f));

            camera.Render();

            // ReadPixels copies from the active render texture, so the target must be made active
            // before reading.
            RenderTexture.active = tempRT;

            // Read the RT contents out into a Texture2D object, that we can encode output into.
            var tex = new Texture2D(AVATAR_SNAPSHOT_WIDTH, AVATAR_SNAPSHOT_HEIGHT, TextureFormat.RGBA32, false);
            tex.ReadPixels(new Rect(0, 0, AVATAR_SNAPSHOT_WIDTH, AVATAR_SNAPSHOT_HEIGHT), 0, 0);

            camera.targetTexture = null;
            RenderTexture.active = null;

            UnityEngine.Object.Destroy(tempRT);
            // Destroys the whole temporary character from its root, along with the render texture
            // and the camera.
            UnityEngine.Object.Destroy(umaCharacter.transform.root.gameObject);
            UnityEngine.Object.Destroy(cameraContainer);

            var pixelbuf = tex.EncodeToPNG();

            // The file is written to the cache before its path is handed to the upload. onComplete
            // runs whether or not the snapshot was stored.
            if (storeAndUpload)
            {
                var path = SaveSnapshotToCache(pixelbuf, StudentProxy.instance.CurrentStudent.id);
                SendSnapshot(path);
            }

            onComplete(pixelbuf);
        }

        private static void SendSnapshot(string pngPath)
        {
            // Uploads the cached file as a PNG. The response callback takes no action.
            SolrarelProxy.instance.SetUserAvatar(pngPath, "image/png", (a, r, j) =>
            {
                
            });
        }

    }
}
