/*
 * Shows the current student's profile picture, read once when the object wakes.
 */
using UnityEngine;
using UnityEngine.UI;

using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model;


namespace Product_Student
{
    public class PlayerIcon : MonoBehaviour
    {
        [SerializeField] private Image image;

        public void Awake()
        {
            image.sprite = StudentProxy.instance.CurrentStudent.ProfileImage;
        }
    }
}
