/*
 * One row of the class list, showing the number the caller passes (the join screen passes 1-based
 * positions) and the class name.
 */
using TORLAVAN.Model.Data.Content;
using UnityEngine;
using UnityEngine.UI;

public class ClassRoomListItem : MonoBehaviour
{
    [SerializeField]
    private Text classNumberText;
    [SerializeField]
    private Text classNameText;

    public void Initialize(int number, ClassVO classVO)
    {
        classNumberText.text = number.ToString();
        classNameText.text = classVO.Name;
    }
}
