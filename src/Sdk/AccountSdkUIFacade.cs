/*
 * Root view of the account window. It attaches each sub-view component to its named child and
 * shows or hides those sub-views in response to EventSystem messages, SDK login and logout events,
 * and callbacks from CommonUiUtil and CloudSaveUiUtil. It also toggles its own visibility through
 * a CanvasGroup. The login panel in use is read from AccountStateManager's LoginPlaneType on each
 * call, so showing, hiding and account filling all reach the same panel. InitView has to run
 * before the other members, because it fills the view fields and subscribes the handlers that
 * OnDestroy later removes.
 */
using System;
using System.Collections.Generic;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Sdk.UI;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core;
using BraroNia.Services.UserAuthService;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Sdk
{
    public class AccountSdkUIFacade : BaseUIView
    {
        //账号-验证绑定手机
        private CommonPhoneVerifyView _commonPhoneVerifyView;
        private AccountLoginView _accountLoginView;
        private PhoneRegisteView _phoneRegisteView;
        private EmailLoginRegisteView _emailLoginRegisteView;
        private ChangeEmailView _changeEmailView;
        private AccountInformationView _accountInformationView;
        private AccountChangePasswordView _accountChangePasswordView;
        private CloudSaveInfoView _cloudSaveInfoView;

        //当前显示的界面
        private BaseUIView _currentShowView;

        //记录遮罩层的队列
        private Queue<BaseUIView> _maskViews;

        private CanvasGroup _canvasGroup;

        public Button CloudSaveInfoBtn;
        public Button AccountInformationBtn;

        /// <summary>
        /// Multicast delegate of actions waiting for the app to regain focus; AddFocusAction fills
        /// it and OnApplicationFocus empties it.
        /// </summary>
        public Action FocusActionList;

        public override void InitView()
        {
            // If a child with one of these names is missing from the prefab, Find returns null and
            // the following GetComponent or AddComponent call throws, so the names here must match
            // the prefab.
            CloudSaveInfoBtn = transform.Find("CloudSaveInfoBtn").GetComponent<Button>();
            AccountInformationBtn = transform.Find("AccountInformationBtn").GetComponent<Button>();

            // The sub-view scripts are attached at runtime with AddComponent rather than fetched,
            // so each run of InitView adds a new component to each child.
            _accountLoginView = transform.Find("AccountLoginView").gameObject.AddComponent<AccountLoginView>();
            _phoneRegisteView = transform.Find("PhoneRegisteView").gameObject.AddComponent<PhoneRegisteView>();
            _emailLoginRegisteView = transform.Find("EmailLoginRegisteView").gameObject.AddComponent<EmailLoginRegisteView>();
            _changeEmailView = transform.Find("ChangeEmailView").gameObject.AddComponent<ChangeEmailView>();
            _accountInformationView = transform.Find("AccountInformationView").gameObject.AddComponent<AccountInformationView>();
            _accountChangePasswordView = transform.Find("AccountChangePasswordView").gameObject.AddComponent<AccountChangePasswordView>();
            _commonPhoneVerifyView = transform.Find("CommonPhoneVerifyView").gameObject.AddComponent<CommonPhoneVerifyView>();
            _cloudSaveInfoView = transform.Find("CloudSaveInfoView").gameObject.AddComponent<CloudSaveInfoView>();
            // Hands the information view the same phone-verify instance that this facade holds and
            // hides.
            _accountInformationView.SetPhoneVerifyView(_commonPhoneVerifyView);

            _canvasGroup = transform.GetComponent<CanvasGroup>();

            CloudSaveInfoBtn.onClick.AddListener(ClickInfoBtn);
            AccountInformationBtn.onClick.AddListener(ClickDataBtn);

            // Every subscription here has a matching removal in OnDestroy. A handler added here
            // without a removal there leaves the event source holding a reference to this object
            // after it is destroyed.
            EventSystem.AddListener(NewUIEventEnum.CloseCloudSaveView, HideCloudSave);
            EventSystem.AddListener(NewUIEventEnum.OpenPhoneRegisteView, OpenPhoneRegisteView);
            EventSystem.AddListener<string>(NewUIEventEnum.OpenChangeAccountPasswordView, OpenChangePasswordView);
            EventSystem.AddListener<string>(NewUIEventEnum.OpenLoginView, OpenLoginView);
            EventSystem.AddListener(NewUIEventEnum.CloseLoginView, CloseAccountLoginView);
            EventSystem.AddListener(NewUIEventEnum.OpenChangeEmailView, OpenChangeEmailView);
            EventSystem.AddListener<string>(NewUIEventEnum.AddUseAccount, AddUsedAccount);

            // Passing true includes inactive children, so input fields on hidden sub-views also
            // get wrapped text.
            foreach(var input in GetComponentsInChildren<InputField>(true))
            {
                input.textComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
            }

            SdkEvents.LogoutAction += LogOut;
            CommonUiUtil.FocusCheckAction += AddFocusAction;
            CloudSaveUiUtil.AddAccountViewAction += AddUsedAccount;
            CloudSaveUiUtil.OpenBindPhoneViewAction += OpenBindPhoneViewAction;
            CloudSaveUiUtil.OpenLoginViewAction += OpenLoginViewAction;
            SdkEvents.LoginResultAction += OnLoginResult;
            // When AdditionalRules is null, the ?? falls back to true, so the cloud-save button is
            // shown unless the config sets ShowCloudInfoButton to false.
            CloudSaveInfoBtn.gameObject.SetActive(AccountStateManager.Instance.Config.Distro.AdditionalRules?.ShowCloudInfoButton ?? true);
            AccountInformationBtn.gameObject.SetActive(true);

            // All sub-views start hidden; ShowPasswordLoginUI and the event handlers decide later
            // which one to show.
            _accountLoginView.HideView();
            _phoneRegisteView.HideView();
            _changeEmailView.HideView();
            _emailLoginRegisteView.HideView();
            _accountInformationView.HideView();
            _accountChangePasswordView.HideView();
            _commonPhoneVerifyView.HideView();
            _cloudSaveInfoView.HideView();

            base.InitView();
        }

        public void OnDestroy()
        {
            EventSystem.RemoveListener(NewUIEventEnum.CloseCloudSaveView, HideCloudSave);
            EventSystem.RemoveListener(NewUIEventEnum.OpenPhoneRegisteView, OpenPhoneRegisteView);
            EventSystem.RemoveListener<string>(NewUIEventEnum.OpenChangeAccountPasswordView, OpenChangePasswordView);
            EventSystem.RemoveListener<string>(NewUIEventEnum.OpenLoginView, OpenLoginView);
            EventSystem.RemoveListener(NewUIEventEnum.CloseLoginView, CloseAccountLoginView);
            EventSystem.RemoveListener(NewUIEventEnum.OpenChangeEmailView, OpenChangeEmailView);
            EventSystem.RemoveListener<string>(NewUIEventEnum.AddUseAccount, AddUsedAccount);

            SdkEvents.LogoutAction -= LogOut;
            CommonUiUtil.FocusCheckAction -= AddFocusAction;
            CloudSaveUiUtil.AddAccountViewAction -= AddUsedAccount;
            CloudSaveUiUtil.OpenBindPhoneViewAction -= OpenBindPhoneViewAction;
            CloudSaveUiUtil.OpenLoginViewAction -= OpenLoginViewAction;
            SdkEvents.LoginResultAction -= OnLoginResult;

            // Each child's OnDestroy is called here only when that view is not active and enabled
            // at the moment the facade is destroyed.
            if (!_commonPhoneVerifyView.isActiveAndEnabled)
            {
                _commonPhoneVerifyView.OnDestroy();
            }

            if (!_accountLoginView.isActiveAndEnabled)
            {
                _accountLoginView.OnDestroy();
            }

            if (!_phoneRegisteView.isActiveAndEnabled)
            {
                _phoneRegisteView.OnDestroy();
            }

            if (!_emailLoginRegisteView.isActiveAndEnabled)
            {
                _emailLoginRegisteView.OnDestroy();
            }

            if (!_accountChangePasswordView.isActiveAndEnabled)
            {
                _accountChangePasswordView.OnDestroy();
            }

            if (!_cloudSaveInfoView.isActiveAndEnabled)
            {
                _cloudSaveInfoView.OnDestroy();
            }
        }

        /// <summary>
        /// Only a successful login in OAuth-only mode changes anything here: it brings back the two
        /// corner buttons that ShowPasswordLoginUI hides before login.
        /// </summary>
        private void OnLoginResult(IResult<AccountSuccessResult, Failure<AccountFailResult>> eventResult)
        {
            Singleton<LogHelper>.Instance.Log($"OnLoginResult {eventResult.IsOk()}");
            if (eventResult.IsOk())
            {
                if (AccountStateManager.Instance.OnlyLoginByOAuth())
                {
                    CloudSaveInfoBtn.gameObject.SetActive(AccountStateManager.Instance.Config.Distro.AdditionalRules?.ShowCloudInfoButton ?? true);
                    AccountInformationBtn.gameObject.SetActive(true);
                }
            }
        }

        public void ShowPasswordLoginUI()
        {
            Singleton<LogHelper>.Instance.Log($"InitChildView {AccountStateManager.Instance.HasLoggedIn}");
            // Before login in OAuth-only mode, both corner buttons are hidden; OnLoginResult shows
            // them again after a successful login.
            if (AccountStateManager.Instance.OnlyLoginByOAuth()
                && !AccountStateManager.Instance.HasLoggedIn)
            {
                CloudSaveInfoBtn.gameObject.SetActive(false);
                AccountInformationBtn.gameObject.SetActive(false);
            }
            
            // The panel not chosen by GetLoginView is always hidden. For example, with
            // LoginPlaneType PhoneOrEmail, not logged in and not OAuth-only, AccountLoginView is
            // shown and EmailLoginRegisteView hidden. In OAuth-only mode both are hidden, and once
            // logged in both are hidden as well.
            var showLoginView = GetLoginView();
            BaseUIView hideLoginView = showLoginView == _accountLoginView ? _emailLoginRegisteView : _accountLoginView;
            if (AccountStateManager.Instance.HasLoggedIn)
            {
                showLoginView.HideView();
                hideLoginView.HideView();
            }
            else
            {
                if (AccountStateManager.Instance.OnlyLoginByOAuth())
                {
                    showLoginView.HideView();
                }
                else
                {
                    showLoginView.ShowView();
                }

                hideLoginView.HideView();
            }

            // A banned user gets the localized account-forbidden message through
            // CommonUiUtil.ShowMsg, whatever panel state was set above.
            if (AccountStateManager.Instance.State.User != null && AccountStateManager.Instance.State.User.Banned)
            {
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent,
                    Singleton<Localization>.Instance.GetErrorCodeLocalization(LegacyErrCode.Account_forbidden, ""), 2f);
            }
        }

        #region 界面逻辑
        /// <summary>
        /// 点击次级按钮-个人信息呈现
        /// </summary>
        public void ClickInfoBtn()
        {
            // The two corner buttons switch between the information view and the cloud-save view,
            // and each one hides the other view first so that only one is open.
            _accountInformationView.HideView();
            _cloudSaveInfoView.ShowView();
        }

        /// <summary>
        /// 点击次级按钮-账户资料呈现
        /// </summary>
        public void ClickDataBtn()
        {
            _cloudSaveInfoView.HideView();
            _accountInformationView.ShowView();
        }

        #endregion

        public override void ShowView(params object[] objects)
        {
            // Visibility is toggled through the CanvasGroup while the GameObject stays active, and
            // base.ShowView is not called.
            _canvasGroup.alpha = 1;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
            Active = true;
        }

        public override void HideView(params object[] objects)
        {
            // Alpha 0 makes the window invisible, and with interactable and blocksRaycasts off,
            // clicks pass through to whatever lies behind it.
            _canvasGroup.alpha = 0;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
            Active = false;
        }

        public void HideRightBottom()
        {
            CloudSaveInfoBtn.gameObject.SetActive(false);
            AccountInformationBtn.gameObject.SetActive(false);
        }

        /// <summary>
        /// As in OnLoginResult, the cloud-save button follows the config rule.
        /// </summary>
        public void ShowRightBottom()
        {
            CloudSaveInfoBtn.gameObject.SetActive(AccountStateManager.Instance.Config.Distro.AdditionalRules?.ShowCloudInfoButton ?? true);
            AccountInformationBtn.gameObject.SetActive(true);
        }


        /// <summary>
        /// Reads the panel type on each call, so a change to LoginPlaneType in state redirects
        /// later show, hide and SetAccount calls. Only PhoneOrEmail selects AccountLoginView, while
        /// EmailOnly and any other value select EmailLoginRegisteView.
        /// </summary>
        public BaseUIView GetLoginView()
        {
            switch (AccountStateManager.Instance.State.View.LoginPlaneType)
            {
                case LoginPlaneType.PhoneOrEmail:
                    return _accountLoginView;
                case LoginPlaneType.EmailOnly:
                    return _emailLoginRegisteView;
                default:
                    return _emailLoginRegisteView;
            }
        }

        /// <summary>
        /// Uses the same pattern for registration: Phone selects PhoneRegisteView, and every other
        /// value selects EmailLoginRegisteView.
        /// </summary>
        private BaseUIView GetRegisteView()
        {
            switch (AccountStateManager.Instance.State.View.RegisterPlaneType)
            {
                case RegisterPlaneType.Phone:
                    return _phoneRegisteView;
                case RegisterPlaneType.Email:
                    return _emailLoginRegisteView;
                default:
                    return _emailLoginRegisteView;
            }
        }

        private void OpenPhoneRegisteView()
        {
            _phoneRegisteView.ShowView();
        }

        private void OpenChangePasswordView(string account)
        {
            _accountChangePasswordView.ShowView(account);
        }


        private void OpenLoginView(string account)
        {
            // The panel is shown first, and a null or empty account leaves its input as it was.
            GetLoginView().ShowView();

            if (!string.IsNullOrEmpty(account))
            {
                SetAccount(account);
            }
        }

        private void CloseAccountLoginView()
        {
            GetLoginView().HideView();
        }

        private void OpenChangeEmailView()
        {
            _changeEmailView.ShowView();
        }

        /// <summary>
        /// A failed logout changes nothing. On success, the phone registration view is closed, and
        /// in OAuth-only mode the whole window is hidden as well.
        /// </summary>
        private void LogOut(bool logoutSuccess)
        {
            if (logoutSuccess)
            {
                _phoneRegisteView.HideView();
                if (AccountStateManager.Instance.OnlyLoginByOAuth())
                {
                    HideView();
                }
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of the current login panel. GetLoginView returns only
        /// these two types, so exactly one branch runs.
        /// </summary>
        private void SetAccount(string account)
        {
            var view = GetLoginView();
            if (view is AccountLoginView)
                (view as AccountLoginView).SetAccount(account);
            else if (view is EmailLoginRegisteView)
                (view as EmailLoginRegisteView).SetAccount(account);
        }

        /// <summary>
        /// Uses the same type dispatch as SetAccount but passes the account to the chosen panel's
        /// AddUsedAccounts.
        /// </summary>
        private void AddUsedAccount(string account)
        {
            var view = GetLoginView();
            if (view is AccountLoginView)
                (view as AccountLoginView).AddUsedAccounts(account);
            else if (view is EmailLoginRegisteView)
                (view as EmailLoginRegisteView).AddUsedAccounts(account);
        }

        /// <summary>
        /// Opens the bind-phone flow through the information view and then registers the caller's
        /// action as that view's hide-bind-phone callback.
        /// </summary>
        private void OpenBindPhoneViewAction(Action action)
        {
            _accountInformationView.ClickBindPhoneBtn();
            _accountInformationView.SetHideBindPhoneCallback(action);
        }

        private void OpenLoginViewAction()
        {
            GetLoginView().ShowView();
        }

        /// <summary>
        /// Looks the canvas up by name. A fresh copy is renamed because Instantiate appends
        /// "(Clone)", which would make the next GameObject.Find miss it and create another canvas.
        /// DontDestroyOnLoad keeps the canvas across scene loads.
        /// </summary>
        public static Transform GetCloudSaveCanvas()
        {
            var cloudSaveCanvas = GameObject.Find("AccountsCanvas");
            if (cloudSaveCanvas == null)
            {
                cloudSaveCanvas = UnityEngine.Object.Instantiate(Singleton<ResourcesHelper>.Instance.Load<GameObject>("AccountSdkPrefabs/AccountsCanvas"));
                cloudSaveCanvas.name = "AccountsCanvas";
                UnityEngine.Object.DontDestroyOnLoad(cloudSaveCanvas);
            }
            return cloudSaveCanvas.transform;
        }

        /// <summary>
        /// Reuses a facade already in the scene. Otherwise it loads the LoginWindow prefab,
        /// instantiates it under the shared canvas and attaches a new facade component to it.
        /// </summary>
        public static AccountSdkUIFacade GetAccountSdkUIFacade()
        {
            AccountSdkUIFacade accountSdkUIFacade = GameObject.FindObjectOfType<AccountSdkUIFacade>();
            if (accountSdkUIFacade == null)
            {
                //帐号界面
                GameObject loginWindow = Singleton<ResourcesHelper>.Instance.Load<GameObject>("AccountSdkPrefabs/LoginWindow");
                Transform canvasTransform = GetCloudSaveCanvas();
                accountSdkUIFacade = UnityEngine.Object.Instantiate(loginWindow, canvasTransform).gameObject.AddComponent<AccountSdkUIFacade>();
            }
            return accountSdkUIFacade;
        }

        /// <summary>
        /// Static handler for CloseCloudSaveView that goes through GetAccountSdkUIFacade, so if no
        /// facade exists, one is created just to hide its login panel.
        /// </summary>
        public static void HideCloudSave()
        {
            GetAccountSdkUIFacade().GetLoginView().HideView();
        }

        /// <summary>
        /// Actions are chained onto the multicast delegate, so adding the same action twice makes
        /// it run twice on the next focus.
        /// </summary>
        private void AddFocusAction(Action action)
        {
            FocusActionList += action;
        }

        /// <summary>
        /// Runs the queued actions when focus returns and then clears the list, so each queued
        /// action runs once. Losing focus leaves the queue untouched.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                FocusActionList?.Invoke();
                FocusActionList = null;
            }
        }
    }
}
