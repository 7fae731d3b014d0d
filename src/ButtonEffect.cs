/*
 * Drives the look of a UI button from pointer events: scale tweens through iTween, sprite swaps on
 * the background and icon, and tints on the icon and text. Awake captures the starting scale and
 * sprites, and every effect either restores or departs from those captured values. The
 * buttonPressed flag is set on pointer down and cleared on pointer up. It decides whether entering
 * and leaving show the pressed look again or only the highlight. Awake must run before any pointer
 * event, since every effect reads what it stores.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;



    public class ButtonEffect : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler,IPointerDownHandler,IPointerUpHandler
    {
        #region Variables

        [SerializeField] private bool scaleEffect = true;
        [SerializeField] private bool iconChanged = true;
        [SerializeField] private bool iconScalEffect = true;
        public bool textColorChange=true;
        public Image bgImage;
        [SerializeField] private Sprite bgPressedSprite;
       
        [SerializeField] private Image iconImage;
        [SerializeField] private Sprite iconPressed;
        private Color normalTextcolor = Color.black;
        private Color pressedTextColor = Color.white;
        public Text _text;

        private RectTransform imgRect;
        /// <summary>
        /// Starting local scale of this object, read in Awake. The pressed and hover scales are
        /// derived from it, and the background and icon tweens use it as their resting scale.
        /// </summary>
        private Vector3 actualScale;
        private Vector3 pressedScale;
        private Vector3 howerscale;
        private Image _image;
        private Sprite actualBg;
        private Sprite actualIcon;
        private bool buttonPressed;


        #endregion

        #region Unity functions

        private void Awake()
        {
            imgRect = gameObject.GetComponent<RectTransform>();
            actualScale = imgRect.localScale;
            _image = GetComponent<Image>();
            // Only x and y change; z is kept. A starting scale of (1, 1, 1) gives (0.9, 0.9, 1)
            // here, and the hover scale below gives (1.05, 1.05, 1).
            pressedScale = new Vector3(actualScale.x*0.9f,actualScale.y*0.9f,actualScale.z);
            howerscale = new Vector3(actualScale.x*1.05f,actualScale.y*1.05f,actualScale.z);
            // bgImage must be assigned because it is read without a check. iconImage may be left
            // unset.
            actualBg = bgImage.sprite;
            if (iconImage)
            {
                actualIcon = iconImage.sprite;
            }

        }
        #endregion

        #region Helper FUnctions
        /// <summary>
        /// Grows the background to the hover scale over 0.2 seconds, and the icon too when
        /// iconScalEffect allows. It restores the normal background sprite but leaves the icon
        /// sprite and text color as they are.
        /// </summary>
        void HighLightedEffect()
        {

            if (scaleEffect)
            {
                iTween.ScaleTo(bgImage.rectTransform.gameObject,
                    iTween.Hash("scale", howerscale, "time", 0.2f, "easeType", iTween.EaseType.easeOutBack, "isLocal", true));
                if (iconScalEffect && iconImage)
                    iTween.ScaleTo(iconImage.rectTransform.gameObject,
                        iTween.Hash("scale", howerscale, "time", 0.2f, "easeType", iTween.EaseType.easeOutBack, "isLocal", true));
            }
            
            BgChange(false);
        }

            void TextColorChange(bool pressed)
        {
            if (_text != null)
                _text.color = pressed ? pressedTextColor : normalTextcolor;
            
            

        }
        /// <summary>
        /// Returns every part to its resting state. Unlike PressedEffect, it resets the icon and
        /// text without checking iconChanged or textColorChange.
        /// </summary>
        void NoramlEffect()
        {
            if (scaleEffect)
            {
                iTween.ScaleTo(bgImage.rectTransform.gameObject,
                    iTween.Hash("scale", actualScale, "time", 0.2f, "easeType", iTween.EaseType.easeOutBack, "isLocal", true));
                if(iconImage)
                    iTween.ScaleTo(iconImage.rectTransform.gameObject,
                        iTween.Hash("scale", actualScale, "time", 0.2f, "easeType", iTween.EaseType.easeOutBack, "isLocal", true));
                
            }
            
            ParentButtonPressedScale(false);
            BgChange(false);
                IconChange(false);
                
            TextColorChange(false);


        }

        void IconChange(bool pressed)
        {
            if (iconImage)
            {
                iconImage.sprite = pressed ? iconPressed : actualIcon;
                // The icon is tinted with the same two colors as the text: white when pressed,
                // black otherwise.
                iconImage.color = pressed ? pressedTextColor : normalTextcolor;
            }
            

            
        }

        void BgChange(bool pressed)
        {
            bgImage.sprite = pressed?bgPressedSprite:actualBg;
        }

        /// <summary>
        /// Background and icon tween back to resting scale, undoing any hover growth, while the
        /// whole button shrinks to pressedScale.
        /// </summary>
        void PressedEffect()
        {
            if (scaleEffect)
            {
                iTween.ScaleTo(bgImage.rectTransform.gameObject,
                    iTween.Hash("scale", actualScale, "time", 0.2f, "easeType", iTween.EaseType.easeOutBack, "isLocal", true));
                if(iconImage)
                    iTween.ScaleTo(iconImage.rectTransform.gameObject,
                        iTween.Hash("scale", actualScale, "time", 0.2f, "easeType", iTween.EaseType.easeOutBack, "isLocal", true));
                
            }
            ParentButtonPressedScale(true);
            BgChange(true);
            if(iconChanged)
                IconChange(true);

            if(textColorChange)
                TextColorChange(true);


        }

        /// <summary>
        /// Tweens this object's own RectTransform to pressedScale when pressed, or back to the
        /// starting scale otherwise. Does nothing when scaleEffect is off.
        /// </summary>
        void ParentButtonPressedScale(bool pressed)
        {
            if (scaleEffect)
            {
                iTween.ScaleTo(imgRect.gameObject,
                    iTween.Hash("scale", pressed ? pressedScale : actualScale, "time", 0.2f, "easeType", iTween.EaseType.easeOutBack,
                        "isLocal", true));
            }

        }
        #endregion
        #region Pointer Down events
        /// <summary>
        /// While the pointer is still held down, entering again restores the pressed look instead
        /// of the hover.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (buttonPressed)
            {
                PressedEffect();
                return;
            }
            HighLightedEffect();
        }

        /// <summary>
        /// If the button is still held, leaving drops the pressed shrink but keeps the hover growth
        /// and normal background. Otherwise everything resets.
        /// </summary>
        public  void OnPointerExit(PointerEventData eventData)
        {
            if (buttonPressed)
            {
                HighLightedEffect();
                ParentButtonPressedScale(false);
            }
            else
            {
                NoramlEffect();
            }
            if (iconChanged)
                IconChange(false);
                
            if (textColorChange)
                TextColorChange(false);
            
        }

        
        public void OnPointerDown(PointerEventData eventData)
        {
            buttonPressed = true;
            PressedEffect();
        }

        /// <summary>
        /// The flag is cleared first so later enter and exit events treat the button as released.
        /// IsPointerOverGameObject asks whether the pointer is over any EventSystem object, which
        /// picks between the hover and resting looks.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            buttonPressed = false;
             {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                    HighLightedEffect();
                    return;
            }
                NoramlEffect();
                
            }
        }

    
        #endregion

    }
