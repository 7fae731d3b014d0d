/*
 * Holds scene references to three icon objects for a download-all control; no behaviour is
 * attached here.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TORLAVAN.Teacher.View;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data.Users;
using Analytics;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentMainDownload : MonoBehaviour
    {
        public GameObject iconDownloadedAll;
        public GameObject iconDownloadAll;
        public GameObject iconDeleteAll;
    }
}
