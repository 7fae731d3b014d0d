/*
 * Holds the four flags a login screen is opened with: teacher or student, username entry, key
 * activation, and whether to send the user to the OIDC login page.
 */
using TORLAVAN.Model.Data;
using UView;
using UnityEngine;
using TORLAVAN.Model;
using UnityEngine.UI;
using TORLAVAN.Model.Data.Content;
using LitJson;
using TORLAVAN.RCF;
using Analytics;
using UnityEngine.SceneManagement;

namespace TORLAVAN.Student.View
{
    public class LoginScreenData
    {
        public bool IsTeacher;
        public bool UseUsername;
        public bool IsKeyActivation;
        public bool RedirectToOIDCLoginPage;

        /// <summary>
        /// The last flag defaults to false, so three-argument calls never ask for the OIDC
        /// redirect.
        /// </summary>
        public LoginScreenData(bool isTeacher, bool useUsername, bool isKeyActivation, bool redirectToOIDCLoginPage = false)
        {
            this.IsTeacher = isTeacher;
            this.UseUsername = useUsername;
            this.IsKeyActivation = isKeyActivation;
            this.RedirectToOIDCLoginPage = redirectToOIDCLoginPage;
        }
    }
}
