/*
 * Shows the student's first name and craft points. While the component is enabled, it refreshes
 * the points text whenever ItemProxy raises its craft-points event.
 */
using UnityEngine;
using UnityEngine.UI;

using TORLAVAN.Model;
using TORLAVAN.Student.Model;

namespace TORLAVAN.Student.View.Components
{
	public class UserProfileFields : MonoBehaviour
  {
		[Header("Components")]
		[SerializeField]
		Text userNameField;
		[SerializeField]
		Text makePointsField;

    public void Start()
    {
      UpdateFields();
    }

    void OnEnable()
    {
      // Removing the handler before adding it keeps repeated enables from subscribing twice.
      ItemProxy.instance.craftPointsUpdatedEvent -= OnCraftPointsUpdatedEvent;
      ItemProxy.instance.craftPointsUpdatedEvent += OnCraftPointsUpdatedEvent;
    }

    void OnDisable()
    {
      if (ItemProxy.instance != null)
        ItemProxy.instance.craftPointsUpdatedEvent -= OnCraftPointsUpdatedEvent;
    }
	
    void OnCraftPointsUpdatedEvent(int newValue, int changedAmount, bool receivedFromServer)
    {
      makePointsField.text = newValue.ToString();
    }

		/// <summary>
		/// The name updates only here, because the event handler touches the points text alone.
		/// </summary>
		public void UpdateFields()
		{
			userNameField.text = StudentProxy.instance.CurrentStudent.firstName;
			makePointsField.text = ItemProxy.instance.CraftPoints.ToString();
		}
	}
}
