/*
 * Keeps the audio listener at the player's position, facing along the scene camera's forward
 * direction. Start looks up the IslandSceneController once and caches its camera and player
 * transform. Update then pushes both to AudioListenerProxy every frame, so it relies on that
 * lookup having found a controller.
 */
using TORLAVAN.Model;
using TORLAVAN.Student.View;
using TORLAVAN.Teacher.View.Dashboard;
using TORLAVAN.UMA;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Islands;

namespace TORLAVAN.Islands
{
    public class PlayerAudioListenerController : MonoBehaviour
    {
        private Camera sceneCamera;
        private Transform playerTransform;

        private void Start()
        {
            var sceneController = GameObject.FindFirstObjectByType<IslandSceneController>();
            if (sceneController != null)
            {
                sceneCamera = sceneController.cameraController.cameraScene;
                playerTransform = sceneController.player.transform;
            }
        }

        private void Update()
        {
            AudioListenerProxy.instance.SetListenerPositionAndForward(playerTransform.position, sceneCamera.transform.forward);

        }
    }
}
