/*
 * Holds who signed in and who is currently acting, and drives login, logout and switching between
 * users. Online login stores tokens in the web services and confirms them by fetching the current
 * user's details. It then checks subscriptions through IdentifyUser, may show the Keep Me Logged
 * In popup, validates authorization and builds the user object. Offline login rebuilds the user
 * from saved data instead. AuthedUser is the account that signed in, while ActiveUser can be a
 * student that a teacher plays as. Listeners get results through EventLogin, and the _loadedUser
 * flag lets the Load coroutine report success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Api.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORLAVAN.Classroom.View;
using TORLAVAN.Core;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data.Users;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View;
using TORLAVAN.Teacher.View.Dashboard;
using TORLAVAN.Teacher.View.Admin;
using TORLAVAN.View;
using TORLAVAN.View.GenericView;
using UnityEngine;
using UnityEngine.Events;
using UView;

namespace TORLAVAN.Model
{
    public class UserProxy : AbstractLoadableProxy
    {
        /// <summary>
        /// Raised from the ActiveUser setter only for a non-null user whose id is not "dummy". It
        /// carries a fresh UserAudioVO for that id.
        /// </summary>
        public static event System.Action<UserAudioVO> OnChangingActiveUser = delegate {};
        /// <summary>
        /// Static event raised when a first-time login fails the subscription check in OnOIDCLogin.
        /// </summary>
        public static event System.Action OnLogout = delegate { };
        /// <summary>
        /// Raised with (success, message, payload) at the end of each login path. Failures pass
        /// error codes such as "no_internet" or the backend's error text.
        /// </summary>
        public event UserProxyEvent EventLogin = delegate { };
        /// <summary>
        /// Raised only on a full logout, after content is unloaded and the token is cleared.
        /// </summary>
        public event System.Action EventLogout = delegate { };
        /// <summary>
        /// Invoked on every assignment to ActiveUser, including an assignment of null.
        /// </summary>
        public UnityEvent ChangedActiveUser = new UnityEvent();
        public const string SolrarelPortalPartialRegistration = "SolrarelPortal.PartialRegistration";
        public static UserProxy instance => GetOrCreateProxy<UserProxy>();

        /// <summary>
        /// Uses the same role text as UserRoles.SALES_REP_USB, and is checked only when the active
        /// user is a teacher.
        /// </summary>
        public bool IsSalesRep => ActiveUser is TeacherVO && ActiveUser.HasRole("Sales Rep USB Tool");
        public bool IsTeacher => ActiveUser is TeacherVO;
        public bool IsStudent => ActiveUser is StudentVO;
        /// <summary>
        /// Also needs a ViewClassActivity somewhere in the scene, which is searched for each time
        /// this property is read.
        /// </summary>
        public bool IsStudentBook => IsStudent && FindFirstObjectByType<ViewClassActivity>();
        /// <summary>
        /// True while a teacher account is signed in but a student is the active user, as set up by
        /// LaunchTeacherPlayAsStudent.
        /// </summary>
        public bool IsTeacherAsStudent => ActiveUser is StudentVO && AuthedUser is TeacherVO;
        /// <summary>
        /// Tests only for null. Awake sets authedUserID to an empty string, so this reads true
        /// until a logout sets it to null.
        /// </summary>
        public bool IsLoggedIn => authedUserID != null;
        public string authedUserID { get; private set; }
        public string activeUserID { get; private set; }
        public AbstractUserVO AuthedUser { get; private set; }

        private AbstractUserVO activeUser;
        public UserAudioVO userAudioVO;

        public AbstractUserVO ActiveUser
        {
            get { return activeUser; }
            // Each real user gets a new UserAudioVO. Setting null or the "dummy" id leaves the
            // previous one in place.
            private set
            {
                activeUser = value;
                
                ChangedActiveUser.Invoke();

                if (activeUser != null && activeUser.id != "dummy")
                {
                    userAudioVO = new UserAudioVO(activeUser.id);
                    OnChangingActiveUser(userAudioVO);
                }
            }
        }
        public bool ForceAvatarCreation { get;set; }
        public bool IsLoggingIn { get; private set; }
        public bool gotUserDetails { get; set; }
        public bool TeacherChildLockEnabled { get; set; }
        
        protected void Awake()
        {
            authedUserID = "";
            activeUserID = "";
            AuthedUser = null;
            ActiveUser = null;
        }

        protected void OnDestroy()
        {
            ChangedActiveUser.RemoveAllListeners();
        }

        public override void Load()
        {
            base.Load();

            StartCoroutine(RoutineLoad());
        }

        /// <summary>
        /// Waits frame by frame until either a user is loaded or the base load state is done. A
        /// loaded user dispatches success, while reaching done first is reported as "No user
        /// loaded".
        /// </summary>
        IEnumerator RoutineLoad()
        {
            while (IsDone == false && _loadedUser == false)
            {
                yield return null;
            }

            if (IsDone == false)
            {
                DispatchLoaded();
            }
            else
            {
                DispatchFailedToLoad("No user loaded");
            }
        }

        public void ClearToken()
        {
            // Runs only in play mode, so the web service is not contacted outside it.
            if (Application.isPlaying)
            {
                WebServicesProxy.instance.Webservices.Logout(null);
            }
        }
        
        /// <summary>
        /// Changes only the active user and leaves AuthedUser untouched. This is how
        /// teacher-as-student switching keeps the signed-in teacher.
        /// </summary>
        public void SwitchActiveUser(AbstractUserVO user)
        {
            if (user == null)
            {
                ActiveUser = null;
                activeUserID = null;
                return;
            }  
            
            // switch to user
            ActiveUser = user;
            activeUserID = user.id;
        }

        /// <summary>
        /// Makes the same object both the authed and the active user and marks the user as loaded,
        /// so a pending RoutineLoad dispatches success on its next frame.
        /// </summary>
        public void ForceSetUser(AbstractUserVO user)
        {
            ActiveUser = user;
            AuthedUser = user;
            authedUserID = user.id;
            activeUserID = user.id;
            _loadedUser = true;
        }

        /// <summary>
        /// Logout.
        /// </summary>
        /// <param name="gotoScreen">Goto screen.</param>
        public void Logout(OnLogOutScreen gotoScreen)
        {
            // LoginScreen clears everything and returns to the login view. The other two values
            // keep the signed-in account, make it the active user again and only change location.
            if (gotoScreen == OnLogOutScreen.LoginScreen)
            {
                authedUserID = null;
                AuthedUser = null;

                SwitchActiveUser(null);

                ContentLoadProxy.instance.Unload();
                ClearToken();
                
                EventLogout();
                
                ViewController viewController = ViewControllerProxy.instance.GetViewController();
                viewController.GetComponent<ViewController>().OpenOverlay<OverlayTransition>(
                    TransitionVO.To<ViewAppStart>(0.75f, new LoginScreenData(false, false, false, true), false, true,
                        TransitionVO.TransitionType.IrisIn), true
                );
            }
            else
            {
                StudentModuleProxy.instance.viewController.CloseAllOverlays();
                ContentLoadProxy.instance.Unload(false);
                SwitchActiveUser(AuthedUser);

                switch (gotoScreen)
                {
                    case OnLogOutScreen.TeachersDashboard:
                        ViewControllerProxy.instance.GetViewController().GetComponent<ViewController>().ChangeLocation<ViewClassMenu>(null, true);
                        break;
                    case OnLogOutScreen.CourseListingPage:
                        ViewControllerProxy.instance.GetViewController().GetComponent<ViewController>().ChangeLocation<ViewHybridCourseSelection>(null, true);
                        break;
                    default:
                        // Reached only for values outside the three named members.
                        throw new ArgumentOutOfRangeException(nameof(gotoScreen), gotoScreen, null);
                }
            }
        }
        
        public void Logout(bool forceLoginScreen = false, bool forceTeacherLoginScreen = false, bool forceCourseListingPage = false)
        {
            // Captured before any switching, because SwitchActiveUser below changes what these
            // computed properties return.
            bool wasStudent = instance.IsStudent;
            bool wasTeacherAsStudent = instance.IsTeacherAsStudent;
            bool wasTeacher = instance.IsTeacher;

            // A teacher playing as a student falls back to the teacher account instead of signing
            // out, unless the teacher login screen is forced.
            if (instance.IsTeacherAsStudent && forceTeacherLoginScreen == false) 
            {
                StudentModuleProxy.instance.viewController.CloseAllOverlays();
                ContentLoadProxy.instance.Unload(false);
                SwitchActiveUser(AuthedUser);

                if (forceCourseListingPage)
                {
                    ViewControllerProxy.instance.GetViewController().GetComponent<ViewController>().ChangeLocation<ViewHybridCourseSelection>(null, true);
                }
                else
                {
                    ViewControllerProxy.instance.GetViewController().GetComponent<ViewController>().ChangeLocation<ViewClassMenu>(null, true);
                }
            }
            else
            {
                authedUserID = null;
                AuthedUser = null;
                
                SwitchActiveUser(null);
                
                ContentLoadProxy.instance.Unload();
                ClearToken();
                
                EventLogout();
            }
            
            // A forced teacher login screen wins over everything else. Example: after the
            // teacher-as-student branch, wasStudent is true but so is wasTeacherAsStudent, and
            // wasTeacher is false. In that case no login screen opens unless forceLoginScreen is
            // set.
            if (forceTeacherLoginScreen)
            {
                ViewController viewController = ViewControllerProxy.instance.GetViewController();
                viewController.GetComponent<ViewController>().OpenOverlay<OverlayTransition>(
                    TransitionVO.To<ViewAppStart>(0.75f, new LoginScreenData(true, true, false, false), true, true,
                        TransitionVO.TransitionType.IrisIn), true
                );
            }
            else if ((wasStudent && !wasTeacherAsStudent) || wasTeacher || forceLoginScreen)
            {
                ClearToken();
                ViewController viewController = ViewControllerProxy.instance.GetViewController();
                viewController.GetComponent<ViewController>().OpenOverlay<OverlayTransition>(
                    TransitionVO.To<ViewAppStart>(0.75f, null, false, true,
                        TransitionVO.TransitionType.IrisIn), true
                );
            }
        }

        #region Log In/Out
        
        /// <summary>
        /// Kept so RetryLogin can repeat the last request with the same choice. The Keep Me Logged
        /// In popup updates it again.
        /// </summary>
        private bool _rememberMe = false;
        
        /// <summary>
        /// Set by InitialiseUser and ForceSetUser and polled by RoutineLoad.
        /// </summary>
        private bool _loadedUser;
    
        public void Login(string username, string password, bool rememberMe = true)
        {
            // Kept in memory so RetryLogin and StealthLogin can log in again without asking the
            // user.
            lastEnteredCredentials = new KeyValuePair<string, string>(username, password);
            _rememberMe = rememberMe;

            StartCoroutine(LoginUser(username, password, rememberMe));
        }
        
        public void RetryLogin()
        {
            Debug.Log($"Attempting to re-login... _rememberMe: {_rememberMe}");
            StartCoroutine(LoginUser(lastEnteredCredentials.Key, lastEnteredCredentials.Value, _rememberMe));
        }
    
    
        private KeyValuePair<string, string> lastEnteredCredentials;

        /// <summary>
        /// Uses only the username stored with the token. When cached user data exists for that
        /// name, it builds the user, raises a successful EventLogin and returns true. Otherwise it
        /// returns false without raising any event.
        /// </summary>
        public bool LoginWithOnlyUsername()
        {
            WebServicesProxy.instance.Webservices.GetTokenDataUsername(out string username);
        
            if (!string.IsNullOrEmpty(username))
            {
                bool tokenFileExists = BackendProxy.instance.GetUserData(username, out JObject objectData, out JObject authObjectData, out bool wasOffline);

                if (tokenFileExists)
                {
                    InitialiseUser(objectData, authObjectData);

                    EventLogin(true, null, null);
                    return true;
                }
                return false;
            }
            
            return false;
        }

        private Api.Web.WebServices webServices;
        /// <summary>
        /// Logs in again silently with the last credentials, then reloads the classes and restores
        /// the previous active user and current class.
        /// </summary>
        public IEnumerator StealthLogin()
        {
            string classID = "";
            // Only a teacher-as-student session keeps its student. Otherwise the user produced by
            // the new login becomes active again.
            AbstractUserVO previousActiveUser = IsTeacherAsStudent ? activeUser : null;
            if (ClassProxy.instance.CurrentClass != null)
            {
                classID = ClassProxy.instance.CurrentClass.ClassId;
            }

            yield return StartCoroutine(LoginUser(lastEnteredCredentials.Key, lastEnteredCredentials.Value, false));

            // The class proxy is deleted and reloaded so the class list comes from the new
            // session. The loop waits for that load to finish before the class is restored by its
            // saved id.
            ClassProxy.instance.DeleteSelf();
            ClassProxy.instance.Load();
            while (ClassProxy.instance.IsDone == false)
            {
                yield return null;
            }
            
            // set user back to what it should be
            SwitchActiveUser(previousActiveUser ?? activeUser);

            //restore current class
            if (IsTeacher && !string.IsNullOrEmpty(classID))
            {
                ClassVO classVo = ClassProxy.instance.GetClassForID(classID);
                ClassProxy.instance.SetCurrentClass(classVo);
            }
        }

        IEnumerator LoginUser(string username, string password, bool rememberMe)
        {
            // IsLoggingIn stays true until OnCompleteLogin clears it, and the online branch polls
            // it each frame.
            IsLoggingIn = true;
            gotUserDetails = false;
            yield return StartCoroutine(ApplicationController.instance.TestInternetConnection());
            // The connection test decides between online login with stored tokens and offline
            // login from saved user data.
            if (BackendProxy.instance.IsOnlineOrMixed)
            {
                webServices = WebServicesProxy.instance.Webservices;
                webServices.keepLoggedIn = rememberMe;
                webServices.isTeacher = LoginProxy.instance.UserClaimsHeIsATeacher;
                LoginOnline(username, password, OnCompleteLogin);

                //wait for login to complete
                while (IsLoggingIn)
                {
                    yield return null;
                }
            }
            else
            {
                LoginOffline(username, password);
            }
        }

        /// <summary>
        /// Unlike TryCreateAccount, this marks a login as in progress before the OIDC flow starts.
        /// </summary>
        public IEnumerator TryOIDCLogin(Action<string> onComplete, Action<string> OnError)
        {
            IsLoggingIn = true;
            yield return StartCoroutine(TryOIDC(onComplete, OnError));
        }

        public IEnumerator TryCreateAccount(Action<string> onComplete, Action<string> OnError)
        {
            yield return StartCoroutine(TryOIDC(onComplete, OnError, true));
        }

        /// <summary>
        /// Chains two backend calls. The machine identifier is read from the "uuid" field and
        /// stored in the web services, then used to request the OIDC page URL. onComplete receives
        /// that URL with spaces replaced by %20. Every failure calls OnError, with
        /// "oidc_no_internet" when there is no connection and the backend exception code otherwise.
        /// </summary>
        IEnumerator TryOIDC(Action<string> onComplete, Action<string> OnError, bool isRegistration = false)
        {
            yield return StartCoroutine(ApplicationController.instance.ConnectToTheInternetAndTry(internetAvailable =>
            {
                // The backend mode is set from the connection result before either branch runs.
                BackendProxy.instance.SetMode(internetAvailable);
                if (!internetAvailable)
                {
                    OnError("oidc_no_internet");
                    return;
                }

                webServices = WebServicesProxy.instance.Webservices;
                AceProxy.instance.GetMachineIdentifier((desiredAction, response, data) =>
                {
                    if (desiredAction == BackendProxy.FrontEndAction.Continue && response.data != null && response.data.Contains("uuid"))
                    {
                        string machineIdentifier = data["uuid"].ToString();
                        webServices.UpdateMachineIdentifier(machineIdentifier);
                        AceProxy.instance.GetOIDCPageURL(machineIdentifier, "YOUR_OIDC_CLIENT_ID", (desiredActionGetOIDCPageURL, responseGetOIDCPageURL, dataGetOIDCPageURL) =>
                        {
                            if (desiredActionGetOIDCPageURL == BackendProxy.FrontEndAction.Continue && responseGetOIDCPageURL.data != null && responseGetOIDCPageURL.data.Contains("redirectionUrl"))
                            {
                                string redirectionUrl = dataGetOIDCPageURL["redirectionUrl"].ToString();
                                redirectionUrl = redirectionUrl.Replace(" ", "%20");
                                onComplete(redirectionUrl);
                                return;
                            }
                            OnError(responseGetOIDCPageURL.exceptionCode);
                        }, isRegistration);
                        return;
                    }
                    OnError(response.exceptionCode);
                });
            }));
        }

        void OnCompleteLogin()
        {
            IsLoggingIn = false;
        }
        
        /// <summary>
        /// Has three outcomes. Offline with no saved file gives a "no_internet" failure. Offline
        /// with a saved file builds the user and reports success. Any other combination also fails
        /// with "no_internet".
        /// </summary>
        void LoginOffline(string username, string password)
        {
            bool fileExists = BackendProxy.instance.GetUserData(username, password, out JObject objectData, out JObject authObjectData, out bool wasOffline);
            
            if (wasOffline && fileExists == false)
            {
                EventLogin(false,"no_internet", "no_internet");
                return;
            }

            if (wasOffline && fileExists)
            {
                InitialiseUser(objectData, authObjectData);
                
                //take note of the server time
                BackendProxy.instance.LastValidCallbackInServerTime = DateTime.Parse(objectData[".issued"].ToString());
                
                AceProxy.instance.Initialise(instance.authedUserID);

                EventLogin(true, null, null);
                return;
            }
            
            EventLogin(false, "no_internet", "no_internet");
        }
        
        /// <summary>
        /// Takes the access and refresh tokens already stored in the web services and runs the same
        /// path as a browser login through OnOIDCLogin.
        /// </summary>
        void LoginOnline(string username, string password, Action onComplete = null)
        {
            webServices.GetTokenData(out string accessToken, out string refreshToken);
            OnOIDCLogin(accessToken, refreshToken, webServices.isSolrarelPlatformUser);
        }
        
        /// <summary>
        /// Do the bits we need to do when we do a browser based login - after we have verified it is ok to log in we need to call this function
        /// </summary>
        /// <param name="accessToken">access token</param>
        /// <param name="refreshToken">refresh token</param>
        /// <param name="isSolrarelPlatformUser">Use standard SOLRAREL login (default) or SAMS login</param>
        /// <param name="isFirstTimeLogin">This function is called both directly after a login and subsequently when a login token is still valid. Set to true for login and Keep Me Logged In dialog. Set to false when valid token exists to skip KMLI</param>
        public void OnOIDCLogin(string accessToken, string refreshToken, bool isSolrarelPlatformUser = false, bool isFirstTimeLogin = false)
        {
            if (isFirstTimeLogin)
            {
                ViewControllerProxy.instance.GetViewController().OpenOverlay<OverlayOpaqueLoaderView>(null, true);
            }
            // Clears IsLoggingIn at once, so the wait in LoginUser ends before the user details
            // below come back.
            OnCompleteLogin();
            webServices.isTeacher = LoginProxy.instance.UserClaimsHeIsATeacher;
            webServices.isSolrarelPlatformUser = isSolrarelPlatformUser;
            webServices.SetSessionData(accessToken, refreshToken, "", "");
                        
            string userId = "";
            string userName = ""; 
                        
            // get this data, will confirm if token is actually valid
            SolrarelProxy.instance.GetCurrentUserDetails((frontEndAction, response, json) =>
            {                        
                if (frontEndAction == BackendProxy.FrontEndAction.Continue)
                {
                    //store the user id and username
                    userId = json.SelectToken("$.id").ToString();
                    userName = json.SelectToken("$.username").ToString();

                    webServices.UpdateUserDetails(userId, userName);
                    AceProxy.instance.Initialise(userId);
                    IdentifyUser((successStatus) =>
                    {
                        // IdentifyUser reports 0 for no mapping and 1 for stored mappings, and
                        // both count as success, while -1 fails. On a first login the Keep Me
                        // Logged In popup runs before OnConfirm; with an existing token, OnConfirm
                        // runs directly.
                        if (successStatus >= 0)
                        {
                            if (isFirstTimeLogin) 
                            {
                                AskForKeepMeLoggedIn(OnConfirm(json, userName));
                            }
                            else
                            {
                                OnConfirm(json, userName)?.Invoke();
                            }
                        }
                        else
                        {
                            // With an existing token, a failed check falls back to a full logout
                            // with the login screen forced.
                            if (!isFirstTimeLogin)
                            {
                                Logout(true);
                                return;
                            }
                            
                            ViewController viewController = ViewControllerProxy.instance.GetViewController();
                            Debug.LogWarning($"IdentifyUserFailed");
                            viewController.OpenOverlay<IdentifyUserFail>(null, false);
                            OnLogout?.Invoke();
                        }
                    });
                }
                else
                {
                    if (isFirstTimeLogin)
                    {
                        ViewControllerProxy.instance.GetViewController().CloseAllOverlays();
                    }

                    EventLogin(false, response?.error, response?.error);
                    // Also set on this failure path, as ValidateAuthorization does on each of its
                    // paths.
                    gotUserDetails = true;
                }
            });
        }
        
        /// <summary>
        /// Stores the subscription mapping list from the response as JSON under
        /// "subscription_mapping" in PlayerPrefs and reports 1. An empty body or empty list reports
        /// 0, and a non-Continue result reports -1. When the first mapping asks for force
        /// migration, the force-migrate popup opens and the callback is never invoked.
        /// </summary>
        public void IdentifyUser(System.Action<int> callback)
        {
            AceProxy.instance.IdentifyUser((frontEndAction, response, data) =>
            {
                Debug.Log("frontEndAction " + frontEndAction.ToString() + " Raw data: " + data?.ToString()+" response : " + response?.ToString());
                if (frontEndAction == BackendProxy.FrontEndAction.Continue)
                {
                    string subscriptions = response.data;
                    if (string.IsNullOrEmpty(subscriptions))
                    {
                        callback?.Invoke(0);
                        return;
                    }
                    
                    List<SubscriptionsMapping> dataList = JsonConvert.DeserializeObject<List<SubscriptionsMapping>>(subscriptions);

                    if(dataList == null || dataList.Count <= 0)
                    {
                        callback?.Invoke(0);
                        return;
                    }
                    
                    IdentifyUserResponse identifyUserResponse = new IdentifyUserResponse
                    {
                        isForceMigrate = dataList[0].isForceMigrate,
                        subscriptionMapping = dataList
                    };
                    
                    PlayerPrefs.SetString("subscription_mapping", JsonConvert.SerializeObject(identifyUserResponse));

                    if (identifyUserResponse.isForceMigrate)
                    {
                        CheckAndInitiateForceMigrate();
                        return;
                    }
                    
                    callback?.Invoke(1);
                }
                else
                {
                    callback?.Invoke(-1);
                }
            });
        }
        
        /// <summary>
        /// Builds a deferred action so the same confirmation can run after the popup or at once. It
        /// validates authorization, then passes the authorization JSON to StoreUserData.
        /// </summary>
        private System.Action OnConfirm(JObject json , string userName )
        {   
            return () =>
            {
                ValidateAuthorization(json, action =>
                {
                    BackendProxy.instance.StoreUserData(userName, "", json, action);
                    
                });
            };           
        }
        
        /// <summary>
        /// Registered on CancelLoading only while the signed-cookie request is in flight. It closes
        /// overlays, drops the session data and returns to the start view.
        /// </summary>
        void AbortLoading()
        {
            var viewController = ViewControllerProxy.instance.GetViewController();
            viewController.CloseAllOverlays();
            WebServicesProxy.instance.Webservices.RemoveSessionData();
            viewController.ChangeLocation<ViewAppStart>(new LoginScreenData(instance.IsTeacher, false, false), false);
        }
        
        void AskForKeepMeLoggedIn(Action OnConfirm)
        {
            // Runs when the popup returns the user's Keep Me Logged In choice.
            OverlayKMLIPopup.Data data = new OverlayKMLIPopup.Data((isKeepMeLoggedInChecked) =>
            {
                // When signed cookies are required, the choice is kept only once the server
                // returns a Set-Cookie header. Without that header, loading fails and OnConfirm
                // never runs.
                if (FunctionalityShowHideProxy.CurrentFunctionalityShowHideComponents.SignCookie)
                {
                    CancelLoading += AbortLoading;

                    AceProxy.instance.GetSignedCookies(isKeepMeLoggedInChecked, (desiredAction, response, data) =>
                    {
                        if (desiredAction == BackendProxy.FrontEndAction.Continue && 
                            response.data != null && response.data.Contains("result") && 
                            data != null && data.Count > 0 && data.ContainsKey("Set-Cookie"))
                        {
                            foreach (var header in data)
                            {
                                for (int i = 0; i < header.Value.Length; i++)
                                {
                                    // Set-Cookie values are masked in the log, and all other
                                    // headers are written out as they are.
                                    Debug.Log(header.Key + ": " + (header.Key == "Set-Cookie" ? "[redacted]" : header.Value[i]));
                                }
                            }

                            //Set-Cookie header has form of CAFCloudFront-Policy=BIG(ish)_BLOB; path=/ 
                            string[] cookies = data["Set-Cookie"];
                            _rememberMe = isKeepMeLoggedInChecked;
                            webServices.UpdateKeepMeLoggedIn(isKeepMeLoggedInChecked);
                            webServices.UpdateSignedCookies(cookies);
                            
                            OnConfirm?.Invoke();
                        }
                        else
                        {
                            //can't do anything without cookies
                            DispatchFailedToLoad("Failed to authorise user with server");
                        }
                        
                        // Unregistered after either outcome, so a later cancel no longer aborts
                        // loading.
                        CancelLoading -= AbortLoading;
                    });
                }
                else
                {
                    _rememberMe = isKeepMeLoggedInChecked;
                    webServices.UpdateKeepMeLoggedIn(isKeepMeLoggedInChecked);
                    
                    OnConfirm?.Invoke();
                }
            });
            ViewController viewController = ViewControllerProxy.instance.GetViewController();
            viewController.OpenOverlay<OverlayKMLIPopup>(data, false);
        }
        #endregion
        
        /// <summary>
        /// Validates the authorization.
        /// </summary>
        /// <param name="loginResponseData">The result of the normal login.</param>
        public void ValidateAuthorization(JObject loginResponseData, System.Action<JObject> onSuccess = null, System.Action onComplete = null)
        {
            SolrarelProxy.instance.GetAuthorizationDetails( (frontEndAction, response, json) =>
            {
                // action_required is read from the login response, not from the authorization
                // response json.
                JToken actionToken = loginResponseData.SelectToken("$.action_required");

                if (frontEndAction == BackendProxy.FrontEndAction.Continue && actionToken != null &&
                    actionToken.ToString() == SolrarelPortalPartialRegistration)
                {
                    EventLogin(false, actionToken.ToString(), "User needs to migrate from SAMS to SOLRAREL services.");
                }
                else if (frontEndAction == BackendProxy.FrontEndAction.Continue && actionToken != null && actionToken.ToString().Contains("RedeemCode"))
                {
                    // Drops the first 11 characters and sends the remainder as the activation key.
                    // A successful redemption repeats the last login.
                    string key = actionToken.ToString().Remove(0, 11);
                    RedeemKey(key);
                }
                else if (frontEndAction == BackendProxy.FrontEndAction.Continue)
                {
                    // The user is built before onSuccess runs, so OnConfirm's data store and the
                    // EventLogin listeners see the new user. onComplete is not called in the two
                    // branches above.
                    InitialiseUser(loginResponseData, json);

                    if (onSuccess != null)
                    {
                        onSuccess(json);
                    }
                    
                    if (onComplete != null)
                    {
                        onComplete();
                    }

                    EventLogin(true, null, null);
                }
                else
                {                    
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    
                    EventLogin(false, response.error, response.error);
                }

                // Set after every branch of the callback.
                gotUserDetails = true;
            } );
        }

        public void CheckAndInitiateForceMigrate()
        {
            ViewController viewController = ViewControllerProxy.instance.GetViewController();
            Debug.Log("POP Up not compatible"+viewController);
            viewController.OpenOverlay<OverlayForceMigratePopup>(null, false);
        }
        
        
        /// <summary>
        /// Builds the signed-in user from the login response and the authorization roles, and makes
        /// it both the authed and the active user.
        /// </summary>
        void InitialiseUser(JObject loginResponseData, JObject authorizationData)
        {
            
            string userId = null;
            // userId is preferred over id. When both are missing, the IDs become null.
            JToken jToken = loginResponseData.SelectToken("$.userId") ?? loginResponseData.SelectToken("$.id");
            if (jToken != null)
            {
                userId = jToken.ToString();
            }

            activeUserID = authedUserID = userId;

            // This TeacherVO is replaced a few lines below by the object that DecideUserType
            // returns.
            AuthedUser = new TeacherVO(loginResponseData);

            // Each element of the roles array becomes one role string. For example, ["ACE
            // Teacher"] gives a single role.
            List<JToken> rolesList = authorizationData.SelectTokens("$.roles[*]").ToList();

            List<string> roles = new List<string>();

            foreach (JToken role in rolesList)
            {
                roles.Add(role.ToString());
            }

            AbstractUserVO assignedUser = DecideUserType(authorizationData, roles);

            AuthedUser = assignedUser;
            AuthedUser.SetRoles(roles);

            SwitchActiveUser(assignedUser);
            AceProxy.instance.Initialise(instance.activeUserID);

            // Lets RoutineLoad finish with success.
            _loadedUser = true;
        }

        public void LaunchTeacherPlayAsStudent(StudentVO student = null)
        {
            // Without a student, a new StudentVO becomes the active user, linked to the current
            // class when there is one, and units launch directly; AuthedUser stays the teacher. A
            // given student is instead passed as data to a transition into ViewAppLoad.
            if (student == null)
            {
                //puts a dummy student in
                student = new StudentVO();
                if (ClassProxy.instance?.CurrentClass != null)
                {
                    student.LinkToClass(ClassProxy.instance.CurrentClass.ClassId);
                }

                instance.SwitchActiveUser(student);
                student.LoadProfileImageFromCache();
                StudentModuleProxy.instance.LaunchUnits(null);
            }
            else
            {
                //puts the specified student in
                ViewController viewController = StudentModuleProxy.instance.viewController;
                viewController.OpenOverlay<OverlayTransition>(
                    TransitionVO.To<ViewAppLoad>(1f, student, false, true, TransitionVO.TransitionType.IrisIn), (AbstractView)null
                );
            }
        }

        /// <summary>
        /// At this point we can work out what kind of user this is (expand to specific type if needed, but default to student if our roles are odd)
        /// </summary>
        /// <param name="authorizationData"></param>
        /// <param name="roles"></param>
        AbstractUserVO DecideUserType(JObject authorizationData, List<string> roles)
        {
            AbstractUserVO result = null;
            
            // Roles match by substring, so any role text containing "ACE Teacher" counts. Example:
            // roles "ACE Teacher" and "ACE Student" give a TeacherVO when the web services
            // isTeacher flag is set and a StudentVO when it is not. With neither role, the flag
            // alone decides.
            bool isATeacher = roles.Any(r => r.Contains(UserRoles.TEACHER));

            bool isAStudent = roles.Any(r => r.Contains(UserRoles.STUDENT));
            
            Debug.Log("<color=lime>User Claim As a teacher: </color>" + LoginProxy.instance.UserClaimsHeIsATeacher+ $"   <color=lime>User Roles:</color> {string.Join(", ", roles)}");
            
            if (WebServicesProxy.instance.Webservices.isTeacher)
            {
                if (isATeacher)
                {
                    result = new TeacherVO(authorizationData);
                }
                else if (isAStudent)
                {
                    result = new StudentVO(authorizationData);
                }
                else
                {
                    result = new TeacherVO(authorizationData);
                }
            }
            else
            {
                if (isAStudent)
                {
                    //STUDENT
                    result = new StudentVO(authorizationData);
                }
                else if (isATeacher)
                {
                    result = new TeacherVO(authorizationData);
                }
                else
                {
                    result = new StudentVO(authorizationData); //default to student
                }
            }
            
            return result;
        }

        /// <summary>
        /// A successful redemption retries the login with the last credentials. A failure raises a
        /// failed EventLogin with the backend error.
        /// </summary>
        void RedeemKey(string key)
        {
            SolrarelProxy.instance.RedeemActivationCode(key, (frontEndAction, response, data) =>
            {
                if (frontEndAction == BackendProxy.FrontEndAction.Continue)
                {
                    //must now retry login
                    RetryLogin();
                }
                else
                {
                    EventLogin(false,response.error, response.error);
                }
            });
        }

        #region Conditions

        public void CourseSelectionForTeacher(in AbstractView view)
        {
            view.ChangeLocation<ViewPractise>();
        }

        #endregion

        public delegate void UserLoadedEvent(bool success, AbstractUserVO user);

        /// <summary>
        /// Signature of EventLogin: a success flag, a message or error code, and a payload text.
        /// </summary>
        public delegate void UserProxyEvent(bool success, string message, string payload);
        public delegate void UserProxyLogoutEvent(AbstractUserVO user, bool wasClassroomMode);

        public delegate void UserValidatedEvent(bool success, bool isValid, int[] classes);
        
        /// <summary>
        /// Written to PlayerPrefs by IdentifyUser. isForceMigrate copies the flag of the first
        /// mapping.
        /// </summary>
        [System.Serializable]
        public class IdentifyUserResponse
        {
            public bool isForceMigrate;
            public List<SubscriptionsMapping> subscriptionMapping = new List<SubscriptionsMapping>();
        }
        [System.Serializable]
        public class SubscriptionsMapping
        {
            public string productBundleId;
            public bool isSolrarelPlatform;
            public bool isForceMigrate;
        }

        /// <summary>
        /// Targets for Logout(OnLogOutScreen). Only LoginScreen signs the account out.
        /// </summary>
        public enum OnLogOutScreen
        {
            LoginScreen,
            CourseListingPage,
            TeachersDashboard
        }
    }
    
    /// <summary>
    /// Role texts matched by substring in DecideUserType.
    /// </summary>
    public class UserRoles
    {
        public const string STUDENT = "ACE Student";
        public const string TEACHER = "ACE Teacher";
        public const string SALES_REP_USB = "Sales Rep USB Tool";
    }
}
