/*
 * Colors a renderer's material from a shared color asset, choosing the main or the accent color by
 * the UseAccentColor flag, which is checked every frame.
 */
using TORLAVAN.Model.Data;
using UnityEngine;

namespace TORLAVAN.View
{
    public class CompanyColorsLibary : ScriptableObject
    {
        [SerializeField]
        private Color mainColor;

        [SerializeField]
        private Color accentColor;

        public Color MainColor { get { return mainColor; } }
        public Color AccentColor { get { return accentColor; } }
    }

    public class MaterialColor : MonoBehaviour 
    {
        [SerializeField]
        protected CompanyColorsLibary companyColorsLibary;

        Renderer Mat;
        public bool UseAccentColor = false;
        /// <summary>
        /// Starts false, so the main color is only applied after UseAccentColor has been switched
        /// on and then off again; setting it true applies the accent on the next frame.
        /// </summary>
        bool currentUseAccentColor = false;

        void Start()
        {
            Mat = GetComponent<Renderer>();
        }

        void Update()
        {
            if (currentUseAccentColor != UseAccentColor)
            {
                if (UseAccentColor)
                {
                    Mat.material.color = companyColorsLibary.AccentColor;
                }
                else
                {
                    Mat.material.color = companyColorsLibary.MainColor;
                }

                currentUseAccentColor = UseAccentColor;
            }
        }
    }
}
