/*
 * Runs a first-time avatar setup in stages. Awake hides the player and the two guide characters.
 * OnShowStart loads a starting recipe for the gender picked in OnCreate into the avatar editor,
 * then a delayed chain (ShowComplete after 0.2 s, PlayIntroAndMove after 1 s more) moves the
 * camera into the body-editing stage. The confirm button advances to guide selection, where
 * OnViewUpdate turns a click on either guide's collider into a saved avatar and the outro
 * coroutine. currentStage is the shared state that gates this input, and the outro ends by
 * launching units.
 */
using System.Collections;
using Analytics;
using DG.Tweening;
using TORLAVAN.Model;
using TORLAVAN.UMA;
using TORLAVAN.View;
using TORLAVAN.View.Student;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View {

    [RequireComponent(typeof(Animator))]
    public class ViewCharacterIntro : AbstractTORLAVANView {

        [Header("Components")]
        [SerializeField] private Button _buttonConfirm;
        [SerializeField] private ScreenAnimator UIAnimator;
        [SerializeField] private AvatarEditor avatarEditor;

        [SerializeField] private Camera uiCamera;

        /// <summary>
        /// Scene camera found by name in OnShowStart; MoveToStage tweens it and OnViewUpdate casts
        /// click rays through it.
        /// </summary>
        private Camera viewCamera;

        /// <summary>
        /// Animation component on the FirstPlaySequence container; camera clips are played from it
        /// by name, from AnimCameraPart1 up to AnimCameraPart6.
        /// </summary>
        private Animation cameraAnimationSequence;

        private AnimationTriggersFirstPlaySequence animationTriggers;

        private ParticleSystem genderChangedParticles;

        /// <summary>
        /// Stages only advance forward; PickGender is just the starting value, since MoveToStage
        /// has no branch for it.
        /// </summary>
        private enum Stage {
            PickGender = 0,
            PickBody = 1,
            PickGuide = 2,
            Outro = 3
        }

        private Stage currentStage;

        private CharacterGender selectedGender;

        private CharacterGuide selectedGuide;

        /// <summary>
        /// Becomes true on the first gender change from the editor, and is reported to analytics
        /// when the outro starts.
        /// </summary>
        private bool changedDefaultGender;

        private BoxCollider colliderJet;

        private BoxCollider colliderMasie;

        private GameObject gameObjectJet;

        private GameObject gameObjectMaisie;

        private GameObject gameObjectPlayer;

        private UMACharacterController characterJet;
        private UMACharacterController characterMaisie;
        private UMACharacterController characterPlayer;

        /// <summary>
        /// Hides all three characters before the view is shown; the player is reactivated by
        /// LoadCharacterGenderRecipe, and the guides are re-hidden in OnShowStart.
        /// </summary>
        private void Awake() {
            Transform container = GameObject.Find("FirstPlaySequence").transform;
            gameObjectJet = container.Find("Jet").gameObject;
            gameObjectMaisie = container.Find("Masie").gameObject;
            gameObjectPlayer = container.Find("Player").gameObject;
            gameObjectJet.SetActive(false);
            gameObjectMaisie.SetActive(false);
            gameObjectPlayer.SetActive(false);
        }

        protected override void OnCreate() {
            currentStage = Stage.PickGender;
            // Random.Range(0f, 1f) returns a float in [0, 1]; values above 0.5 give Boy, and 0.5
            // or below gives Girl, so the split is roughly even.
            selectedGender = Random.Range(0f, 1f) > 0.5f ? CharacterGender.Boy : CharacterGender.Girl;
            // Stays Maise unless the Jet collider is clicked in the PickGuide stage.
            selectedGuide = CharacterGuide.Maise;

            _buttonConfirm.onClick.AddListener(HandleConfirmPressed);
        }

        protected override void OnShowStart(object data) {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Avatar Editor First Time");
            AnalyticsTrackerProxy.instance.SendStartAvatarEditingTiming();
            Transform container = GameObject.Find("FirstPlaySequence").transform;
            // Particles start hidden and are only switched on by HandleGenderChangedEvent.
            genderChangedParticles = container.Find("ChangedParticles").GetComponentInChildren<ParticleSystem>();
            genderChangedParticles.gameObject.SetActive(false);
            cameraAnimationSequence = container.GetComponent<Animation>();

            animationTriggers = FindFirstObjectByType<AnimationTriggersFirstPlaySequence>();

            viewCamera = GameObject.Find("CameraFirstPlaySequence").GetComponent<Camera>();

            // The true argument includes inactive children, which is needed because both guide
            // objects are inactive here.
            colliderJet = gameObjectJet.GetComponentInChildren<BoxCollider>(true);
            colliderMasie = gameObjectMaisie.GetComponentInChildren<BoxCollider>(true);

            characterJet = gameObjectJet.GetComponentInChildren<UMACharacterController>(true);
            characterMaisie = gameObjectMaisie.GetComponentInChildren<UMACharacterController>(true);
            characterPlayer = gameObjectPlayer.GetComponentInChildren<UMACharacterController>(true);

            // Gives the trigger component the controllers for player, Jet and Maisie; the same
            // call is repeated on entering PickGuide.
            animationTriggers.SetAnimators(characterPlayer, characterJet, characterMaisie);

            // Holds the camera at time 0 of the first clip so the view opens on that frame.
            UtilsAnimation.SampleAndHold(cameraAnimationSequence, "AnimCameraPart1", 0f);

            gameObjectJet.SetActive(false);
            gameObjectMaisie.SetActive(false);

            // The recipe load also activates the player object, so only the player is visible
            // while the guides stay hidden.
            UMACharacterRecipe recipe = LoadCharacterGenderRecipe(selectedGender);
            avatarEditor.Initialize(recipe, characterPlayer);
            avatarEditor.GenderChangedEvent += HandleGenderChangedEvent;

            Invoke("ShowComplete", 0.2f);
        }

        /// <summary>
        /// Raised by the avatar editor; stores the new gender for the outro analytics and replays
        /// the particle burst.
        /// </summary>
        private void HandleGenderChangedEvent(CharacterGender obj) {
            selectedGender = obj;
            changedDefaultGender = true;
            genderChangedParticles.gameObject.SetActive(true);
            genderChangedParticles.Play();
        }

        /// <summary>
        /// Completes the show, then schedules the intro and the move to PickBody one second later.
        /// </summary>
        private void ShowComplete() {
            OnShowComplete();
            Invoke("PlayIntroAndMove", 1f);
        }

        private void PlayIntroAndMove() {
            UIAnimator.PlayIntro();
            MoveToStage(Stage.PickBody);
        }

        private void MoveToStage(Stage nextStage) {
            if (nextStage == Stage.PickBody) {
                // The target x scales with the UI camera's aspect relative to 1.756466: at that
                // aspect it is 0.64, at 4:3 (1.333) it is 0.64 × 1.333 / 1.756466 ≈ 0.486.
                float ratio = uiCamera.aspect;
                const float width = 0.64f;
                const float duration = 1f;
                const float originalAspectRatio = 1.756466f;
                Sequence seq = DOTween.Sequence();
                // When the tween starts, OnStart snaps the camera to x 0.87, z -8.07; it then
                // slides to the computed x and z -8.11 over one second.
                seq.Append(viewCamera.transform
                    .DOLocalMove(new Vector3(width * ratio / originalAspectRatio, viewCamera.transform.localPosition.y, -8.11f), duration, false)
                    .OnStart(() => {
                        viewCamera.transform.localPosition = new Vector3(0.87f, viewCamera.transform.localPosition.y, -8.07f);
                    }));
                // Join runs the yaw turn to 13 degrees alongside the move; the x and z angles are
                // read now and kept.
                seq.Join(viewCamera.transform.DOLocalRotate(
                    new Vector3(viewCamera.transform.localEulerAngles.x, 13, viewCamera.transform.localEulerAngles.z),
                    duration));
                currentStage = Stage.PickBody;
            } else if (nextStage == Stage.PickGuide) {
                UIAnimator.PlayOutro();
                UtilsAnimation.PlayForwards(cameraAnimationSequence, "AnimCameraPart2");
                currentStage = Stage.PickGuide;
                animationTriggers.SetAnimators(characterPlayer, characterJet, characterMaisie);
            } else if (nextStage == Stage.Outro) {
                // The avatar is saved with the chosen guide before the outro coroutine starts.
                StudentProxy.instance.SaveAvatar(avatarEditor.WorkingRecipe, selectedGuide, true);
                currentStage = Stage.Outro;
                StartCoroutine(RoutineOutro());
            }
        }

        /// <summary>
        /// Picks a recipe name from gender and the current UMA type; for Monster it is replaced by
        /// monster recipe 0, whatever the gender.
        /// </summary>
        private UMACharacterRecipe LoadCharacterGenderRecipe(CharacterGender gender) {
            string recipeName = UMADefsAvatars.GetRecipeNameForStudent(gender, ItemProxy.instance.CurrentUMAType);
            if (ItemProxy.instance.CurrentUMAType == UMAType.Monster) {
                recipeName = UMADefsAvatars.GetRecipeNameForMonsterStudent(0);
            }

            UMACharacterRecipe recipe = Resources.Load<UMACharacterRecipe>(recipeName).Clone();
            gameObjectPlayer.SetActive(true);
            characterPlayer.LoadCharacter(recipe, characterPlayer.race);

            return recipe;
        }

        private void HandleConfirmPressed() {
            MoveToStage(Stage.PickGuide);
        }

        protected override void OnViewUpdate() {
            // Clicks count only in PickGuide. Jet is tested first, so a ray hitting both colliders
            // picks Jet; moving to Outro changes the stage, so later clicks are ignored.
            if (currentStage == Stage.PickGuide) {
                if (Input.GetMouseButtonDown(0)) {
                    Ray ray = viewCamera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;
                    if (colliderJet.Raycast(ray, out hit, float.MaxValue)) {
                        selectedGuide = CharacterGuide.Jet;
                        MoveToStage(Stage.Outro);
                    } else if (colliderMasie.Raycast(ray, out hit, float.MaxValue)) {
                        selectedGuide = CharacterGuide.Maise;
                        MoveToStage(Stage.Outro);
                    }
                }
            }
        }

        /// <summary>
        /// Camera parts 3 to 5 use a suffix for the chosen guide. Each of the first two waits its
        /// clip time plus 1 s or 0.2 s; part 5 is paused 0.9 s in while the guide speaks.
        /// </summary>
        private IEnumerator RoutineOutro() {
            AnalyticsTrackerProxy.instance.SendStopAvatarEditingTiming(selectedGender, selectedGuide, firstAvatarEdit: true, changedDefaultGender: changedDefaultGender);
            string append = selectedGuide == CharacterGuide.Maise ? "Maise" : "Jet";
            float time = UtilsAnimation.PlayForwards(cameraAnimationSequence, "AnimCameraPart3" + append);
            yield return new WaitForSeconds(time + 1f);
            time = UtilsAnimation.PlayForwards(cameraAnimationSequence, "AnimCameraPart4" + append);
            yield return new WaitForSeconds(time + 0.2f);
            time = UtilsAnimation.PlayForwards(cameraAnimationSequence, "AnimCameraPart5" + append);
            yield return new WaitForSeconds(0.9f);
            UtilsAnimation.Pause(cameraAnimationSequence);

            // The intro voice line is skipped when the guide type is MeerKat. Its id comes from
            // the guide and the recipe gender; the routine waits for the clip's length, or logs a
            // warning and continues if the clip is missing.
            string audioId = "";
            if (ItemProxy.instance.CurrentGuideType != UMAType.MeerKat) {
                if (selectedGuide == CharacterGuide.Jet) {
                    audioId = avatarEditor.WorkingRecipe.gender == TORLAVAN.UMA.CharacterGender.Boy ? "Jet_Boy" : "Jet_Girl";
                } else {
                    audioId = avatarEditor.WorkingRecipe.gender == TORLAVAN.UMA.CharacterGender.Boy ? "Maise_Boy" : "Maise_Girl";
                }

                AudioClip clip = AudioProxy.instance.GetAudioClip(audioId, "Intro");

                if (clip != null) {
                    AudioProxy.instance.Play(clip);
                    yield return new WaitForSeconds(clip.length);
                } else {
                    Debug.LogWarningFormat("AudioClip for {0} not found", audioId);
                }
            }

            // The closing line plays for either guide and is not awaited; the camera resumes at
            // once.
            if (selectedGuide == CharacterGuide.Jet) {
                audioId = "Jet_LetsGo";
            } else {
                audioId = "Maise_LetsGo";
            }

            AudioProxy.instance.Play(audioId, "Intro");
            UtilsAnimation.Resume(cameraAnimationSequence);

            // Waits out the rest of the component's clip plus 0.5 s: for a 3 s clip whose state
            // time is 0.9, that is 3 − 0.9 + 0.5 = 2.6 s.
            yield return new WaitForSeconds(cameraAnimationSequence.clip.length - cameraAnimationSequence[cameraAnimationSequence.clip.name].time + 0.5f);
            // Part 6 gets 1.4 s before units are launched with a null argument.
            time = UtilsAnimation.PlayForwards(cameraAnimationSequence, "AnimCameraPart6");
            yield return new WaitForSeconds(1.4f);

            Student.Model.StudentModuleProxy.instance.LaunchUnits(null);

        }

    }

}
