/*
 * Shows a content item's name and message, both empty by default, and stores the given external id
 * in ExternalId.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComponentContentDetails : MonoBehaviour{
    [SerializeField] private Text contentNameText = null;
    [SerializeField] private Text contentMessageText = null;
    public Transform activityParentTransform;
    public string ExternalId { get; set; }

    public void Setup(string externalId, string contentName = "", string contentMessage = ""){
        ExternalId = externalId;
        contentNameText.text = contentName;
        contentMessageText.text = contentMessage;
    }
}
