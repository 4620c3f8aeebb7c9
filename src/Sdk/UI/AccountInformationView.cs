/*
 * Displays the current user's email, phone, channel UID, device id and local save tag in fields,
 * with buttons to change email, password or phone, bind phone, Apple or Google, and log out.
 * InitView looks up every child by hierarchy path and wires the buttons and the long-press
 * explanations. ShowView fills in the fields, then shows or hides each row and button from
 * AccountStateManager state and config. Each time the view is shown from hidden, it repositions
 * the button panel one frame later. The phone change and bind flows reuse a shared
 * CommonPhoneVerifyView, which must be supplied through SetPhoneVerifyView before those buttons
 * are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using CoreKit.Config;
using UnityEngine;
using UnityEngine.UI;
using Localization = BraroNia.Services.Accounts.Localize.Localization;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class AccountInformationView : BaseUIView
    {
        /// <summary>
        /// Stays null until SetPhoneVerifyView runs. ClickChangePhoneBtn, ClickBindPhoneBtn and
        /// SetHideBindPhoneCallback all dereference it.
        /// </summary>
        private CommonPhoneVerifyView _commonPhoneVerifyView;


        public InputField EmailInputField;

        public InputField PhoneNumberInputField;

        public InputField ChannelName_ChannelUidInputField;

        public InputField DeviceIdInputField;

        public InputField LocalCloudSaveTagInputField;

        /// <summary>
        /// TextContent holds the information rows. BtnContent holds the action buttons, and
        /// AdjustBtnContentPosition places it below TextContent.
        /// </summary>
        public Transform TextContent;
        public Transform BtnContent;

        public Button ExitBtn;

        public Button ChangeEmailBtn;

        public Button ChangePhoneBtn;

        public Button BindPhoneBtn;

        public Button BindAppleBtn;

        public Button BindGoogleBtn;

        public Button LogOutBtn;

        public Button ChangePasswordBtn;

        /// <summary>
        /// A single text shared by every info button. It shows the explanation for whichever button
        /// is being long-pressed.
        /// </summary>
        public Text ExplainText;

        public LongTouch EmailExplainLongTouch;

        public LongTouch PhoneNumberExplainLongTouch;

        public LongTouch ChannelName_ChannelUidExplainLongTouch;

        public LongTouch DeviceIdExplainLongTouch;

        public LongTouch LocalCloudSaveTagExplainLongTouch;


        /// <summary>
        /// Every public reference is overwritten by a transform.Find lookup, so each path must
        /// exist. If one is missing, Find returns null and the next GetComponent call throws.
        /// </summary>
        public override void InitView()
        {
            TextContent = transform.Find("EmailLoginRegisteContent");
            ExitBtn = TextContent.transform.Find("ExplainContent/Title/ExitBtn").GetComponent<Button>();
            BtnContent = transform.Find("BtnContent");
            EmailInputField = TextContent.Find("EmailContent/EmailInputField").GetComponent<InputField>();
            PhoneNumberInputField = TextContent.Find("PhoneNumberContent/PhoneNumberInputField").GetComponent<InputField>();
            ChannelName_ChannelUidInputField = TextContent.Find("ChannelName_ChannelUidContent/ChannelName_ChannelUidInputField")
                .GetComponent<InputField>();
            DeviceIdInputField = TextContent.Find("DeviceIdContent/DeviceIdInputField").GetComponent<InputField>();
            LocalCloudSaveTagInputField = TextContent.Find("LocalCloudSaveTagContent/LocalCloudSaveTagInputField").GetComponent<InputField>();
            ChangeEmailBtn = BtnContent.Find("ChangeEmailBtn").GetComponent<Button>();
            ChangePasswordBtn = BtnContent.Find("ChangePasswordBtn").GetComponent<Button>();
            ChangePhoneBtn = BtnContent.Find("ChangePhoneBtn").GetComponent<Button>();
            BindPhoneBtn = BtnContent.Find("BindPhoneBtn").GetComponent<Button>();
            BindAppleBtn = BtnContent.Find("BindAppleBtn").GetComponent<Button>();
            BindGoogleBtn = BtnContent.Find("BindGoogleBtn").GetComponent<Button>();
            LogOutBtn = BtnContent.Find("LogOutBtn").GetComponent<Button>();
            
            EmailExplainLongTouch = EmailInputField.transform.Find("InfoBtn").GetOrAddComponent<LongTouch>();
            PhoneNumberExplainLongTouch = PhoneNumberInputField.transform.Find("InfoBtn").GetOrAddComponent<LongTouch>();
            ChannelName_ChannelUidExplainLongTouch = ChannelName_ChannelUidInputField.transform.Find("InfoBtn").GetOrAddComponent<LongTouch>();
            DeviceIdExplainLongTouch = DeviceIdInputField.transform.Find("InfoBtn").GetOrAddComponent<LongTouch>();
            LocalCloudSaveTagExplainLongTouch = LocalCloudSaveTagInputField.transform.Find("InfoBtn").GetOrAddComponent<LongTouch>();


            ExplainText = TextContent.Find("ExplainContent/Explain").GetComponent<Text>();
            // The explanation stays hidden until a long press.
            ExplainText.gameObject.SetActive(false);

            ExitBtn.onClick.AddListener(ClickExitBtn);
            ChangeEmailBtn.onClick.AddListener(ClickChangeEmailBtn);
            ChangePasswordBtn.onClick.AddListener(ClickChangePasswordBtn);
            ChangePhoneBtn.onClick.AddListener(ClickChangePhoneBtn);
            BindPhoneBtn.onClick.AddListener(ClickBindPhoneBtn);
            BindAppleBtn.onClick.AddListener(ClickBindAppleBtn);
            BindGoogleBtn.onClick.AddListener(ClickBindGoogleBtn);
            LogOutBtn.onClick.AddListener(ClickLogOutBtn);

            // Each localization key is passed together with Chinese default text, which
            // GetNetLocalization receives when the explanation is shown.
            AddExplain(EmailExplainLongTouch, "cloudsave/to_verify_your_account_cloudsave", "用于登录示例游戏云存档以及接收验证邮件");
            AddExplain(PhoneNumberExplainLongTouch, "cloudsave/to_verify_your_cell_number_cloudsave", "用于登录示例游戏云存档以及接收验证码");
            AddExplain(ChannelName_ChannelUidExplainLongTouch, "cloudsave/channelname_channeluid_explain", "用于标识此云存档的渠道编码");    // "用于标识此云存档的渠道编码"
            AddExplain(DeviceIdExplainLongTouch, "cloudsave/to_identify_your_device", "用于标识你的设备码");      // "用于标识你的设备码"
            AddExplain(LocalCloudSaveTagExplainLongTouch, "cloudsave/to_identify_your_copy_of_localsave", "用于标识你的本地存档"); // "用于标识你的本地存档"

            TextContent.Find("ExplainContent/Title/Text").GetComponent<Text>().AddLocalize("cloudsave/account_info");

            EmailInputField.transform.Find("Placeholder").GetComponent<Text>().AddLocalize("cloudsave/email");  // "邮箱"
            PhoneNumberInputField.transform.Find("Placeholder").GetComponent<Text>().AddLocalize("cloudsave/cell_number");  // "手机号"
            ChannelName_ChannelUidInputField.transform.Find("Placeholder").GetComponent<Text>().AddLocalize("cloudsave/channel_name_channel_uid");  // "渠道名称/渠道账号UID"
            DeviceIdInputField.transform.Find("Placeholder").GetComponent<Text>().AddLocalize("cloudsave/deviceid");  // "设备码"
            LocalCloudSaveTagInputField.transform.Find("Placeholder").GetComponent<Text>().AddLocalize("cloudsave/save_id");  // "本地存档标记"

            ChangeEmailBtn.transform.Find("Text").GetComponent<Text>().AddLocalize("cloudsave/change_email");  // "修改邮箱"
            ChangePasswordBtn.transform.Find("Text").GetComponent<Text>().AddLocalize("cloudsave/reset_password");        // "修改密码"
            ChangePhoneBtn.transform.Find("Text").GetComponent<Text>().AddLocalize("cloudsave/change_phone_number");  // "修改手机号"
            BindPhoneBtn.transform.Find("Text").GetComponent<Text>().AddLocalize("cloudsave/bind_phone");      // "绑定手机号"
            BindAppleBtn.transform.Find("Text").GetComponent<Text>().AddLocalize("ui/bind_apple");      // "绑定 Apple"
            BindGoogleBtn.transform.Find("Text").GetComponent<Text>().AddLocalize("ui/bind_google_play");      // "绑定 Google Play"
            LogOutBtn.transform.Find("Text").GetComponent<Text>().AddLocalize("cloudsave/logout");      // "退出登录"


            base.InitView();
        }

        public void SetPhoneVerifyView(CommonPhoneVerifyView commonPhoneVerifyView)
        {
            _commonPhoneVerifyView = commonPhoneVerifyView;
        }


        public override void ShowView(params object[] objects)
        {
            // All optional rows are hidden first, so a row from an earlier showing does not
            // linger. Each row comes back only if its data is present.
            EmailInputField.transform.parent.gameObject.SetActive(false);
            PhoneNumberInputField.transform.parent.gameObject.SetActive(false);
            ChannelName_ChannelUidInputField.transform.parent.gameObject.SetActive(false);
            DeviceIdInputField.transform.parent.gameObject.SetActive(false);

            // The tag text is only written when the tag is non-empty. An empty tag hides the row
            // but leaves its old text in place.
            var localSaveTag = AccountStateManager.Instance.Events.GetLocalDataId();
            if (!string.IsNullOrEmpty(localSaveTag))
            {
                LocalCloudSaveTagInputField.text = localSaveTag;
            }

            LocalCloudSaveTagInputField.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(localSaveTag));

            var state = AccountStateManager.Instance.State;
            if (state.User != null)
            {
                if (!string.IsNullOrEmpty(state.User.Email))
                {
                    EmailInputField.text = state.User.Email ?? "";
                    EmailInputField.transform.parent.gameObject.SetActive(true);
                    FixData(EmailInputField, state.User.Email, AccountSdkController.DataType.Email);
                }

                if (!string.IsNullOrEmpty(state.User.Phone))
                {
                    PhoneNumberInputField.text = state.User.Phone ?? "";
                    PhoneNumberInputField.transform.parent.gameObject.SetActive(true);
                    FixData(PhoneNumberInputField, state.User.Phone, AccountSdkController.DataType.Phone);
                    // With a phone already on the account, the bind button is hidden here. The
                    // logged-in branch below may set it again.
                    BindPhoneBtn.gameObject.SetActive(false);
                }

                // Any nonzero Id shows the row. A positive Id is shown as its number, while a
                // negative one (for example -5) gives empty text unless FixDataString returns
                // something. The handler is passed AccountName, not the Id.
                if (state.User.Id != 0)
                {
                    ChannelName_ChannelUidInputField.text = state.User.Id > 0 ? state.User.Id.ToString() : "";
                    ChannelName_ChannelUidInputField.transform.parent.gameObject.SetActive(true);
                    FixData(ChannelName_ChannelUidInputField, state.User.AccountName, AccountSdkController.DataType.UUID);
                }
            }

            // The device id row is always shown, whether or not a user is present.
            DeviceIdInputField.text = state.UniqueId;
            DeviceIdInputField.transform.parent.gameObject.SetActive(true);
            FixData(DeviceIdInputField, state.UniqueId, AccountSdkController.DataType.DeviceId);
            if (AccountStateManager.Instance.HasLoggedIn)
            {
                LogOutBtn.gameObject.SetActive(true);

                var acceptsPhoneRegister = AccountStateManager.Instance.AcceptRegisterType(UniversalSdkType.Phone);
                var acceptsEmailRegister = AccountStateManager.Instance.AcceptRegisterType(UniversalSdkType.Email);
                
                var state2 = AccountStateManager.Instance.State;
                var profiles = AccountStateManager.Instance.Config.Distro.Profiles;
                
                // With email-only registration, Change Email appears only when the email is
                // editable and not yet validated, and both phone buttons are hidden. When both
                // types are accepted, or neither, these three buttons keep whatever active state
                // they already had.
                if (acceptsEmailRegister && !acceptsPhoneRegister)
                {
                    ChangeEmailBtn.gameObject.SetActive(profiles.Email.Editable == EditableKind.Editable && state2.User.IsEmailValidated == false);
                    ChangePhoneBtn.gameObject.SetActive(false);
                    BindPhoneBtn.gameObject.SetActive(false);
                }
                // With phone-only registration, an account without a phone gets Bind Phone and an
                // account with a phone gets Change Phone. In both cases the button appears only
                // when the phone profile is editable.
                if (acceptsPhoneRegister && !acceptsEmailRegister)
                {
                    ChangeEmailBtn.gameObject.SetActive(false);
                    if (string.IsNullOrEmpty(state2.User.Phone))
                    {
                        BindPhoneBtn.gameObject.SetActive(profiles.Phone.Editable == EditableKind.Editable);
                        ChangePhoneBtn.gameObject.SetActive(false);
                    }
                    else
                    {
                        BindPhoneBtn.gameObject.SetActive(false);
                        ChangePhoneBtn.gameObject.SetActive(profiles.Phone.Editable == EditableKind.Editable);
                    }
                }
                var acceptsGoogleLogin = AccountStateManager.Instance.AcceptLoginType(UniversalSdkType.Google);
                var acceptsAppleLogin = AccountStateManager.Instance.AcceptLoginType(UniversalSdkType.Apple);

                // Each bind button needs four things: the login type is accepted, no identity of
                // that kind is linked yet (an empty OpenId or Sub), the profile is editable, and
                // GetLegencyAvailable returns true.
                BindGoogleBtn.gameObject.SetActive(acceptsGoogleLogin && string.IsNullOrEmpty(state.User.GooglePlay?.OpenId) && profiles.Google.Editable == EditableKind.Editable && AccountStateManager.Instance.Events.GetLegencyAvailable());
                BindAppleBtn.gameObject.SetActive(acceptsAppleLogin && string.IsNullOrEmpty(state.User.Apple?.Sub) && profiles.Apple.Editable == EditableKind.Editable && AccountStateManager.Instance.Events.GetLegencyAvailable());
                BtnContent.gameObject.SetActive(true);
            }
            else
            {
                BtnContent.gameObject.SetActive(false);
            }
            // Active is read before base.ShowView can change it. The reposition therefore runs
            // only when the view was hidden, not when ShowView is called again while it is
            // visible.
            bool isInitPosition = !Active;
            base.ShowView(objects);
            if (isInitPosition)
            {
                StartCoroutine(AdjustBtnContentPosition());
            }
        }

        /// <summary>
        /// FixData raises this event with the data type and the raw value, and a non-empty return
        /// replaces the field text. With several subscribers, the delegate call returns only the
        /// last handler's result.
        /// </summary>
        public static event Func<AccountSdkController.DataType, string, string>
            FixDataString;


        /// <summary>
        /// Each LongTouch gets its own closure over its key and default string. Pressing hides that
        /// button's "Image/Image" child and shows the explanation; releasing restores the image and
        /// hides the text.
        /// </summary>
        private void AddExplain(LongTouch longTouch, string explainLocalizeKey, string defaultString)
        {
            longTouch.onLongTouch = isLongTouch =>
            {
                if (isLongTouch)
                {
                    longTouch.transform.Find("Image/Image").gameObject.SetActive(false);
                    ExplainText.text = Singleton<Localization>.Instance.GetNetLocalization(explainLocalizeKey,defaultString); ;
                    ExplainText.gameObject.SetActive(true);
                }
                else
                {
                    longTouch.transform.Find("Image/Image").gameObject.SetActive(true);
                    ExplainText.gameObject.SetActive(false);
                }
            };
        }

        private void ClickExitBtn()
        {
            HideView();
        }

        private void ClickChangeEmailBtn()
        {
            HideView();
            EventSystem.Broadcast(NewUIEventEnum.OpenChangeEmailView, false);
        }

        private void ClickChangePasswordBtn()
        {
            HideView();
            // Passes the phone field's current text. This may be FixDataString output rather than
            // the raw phone number.
            EventSystem.Broadcast(NewUIEventEnum.OpenChangeAccountPasswordView, PhoneNumberInputField.text, false);
        }

        private void ClickChangePhoneBtn()
        {
            HideView();
            _commonPhoneVerifyView.SetTitleGa(_commonPhoneVerifyView.ChangePhoneImageGa);
            _commonPhoneVerifyView.SetTitleText(Singleton<Localization>.Instance.GetNetLocalization("cloudsave/change_phone_number", "修改手机号"));
            // {0} is filled with the user's current phone number from state.
            var guideText = string.Format(Singleton<Localization>.Instance.GetNetLocalization("cloudsave/phone_change_account","手机号更换后，需要用新的手机号登录账号，您现在的手机号是：<color=#ffc952>{0}</color>"), AccountStateManager.Instance.State.User.Phone);
            _commonPhoneVerifyView.SetGuideText(guideText);

            // Hiding the shared view first drops the handlers of an earlier, unfinished opening,
            // so only this flow's handler runs on the next result.
            _commonPhoneVerifyView.HideView();
            // The handler is added with +=, so it relies on the HideView call above to clear
            // earlier handlers. AddUseAccount is broadcast only when the server call reports
            // success; a failure is only logged.
            _commonPhoneVerifyView.VerifyPhoneResult += async (result, phoneNumber) =>
            {
                //result为ture 代表点击验证成功按钮
                if (result)
                {
                    var (success, msg) = await AccountSdkController.PhoneChangeAccount(phoneNumber);
                    Debug.Log($"change phone result {(success, msg)}");
                    if (success)
                    {
                        EventSystem.Broadcast(NewUIEventEnum.AddUseAccount, phoneNumber);
                    }
                }
            };

            // Shown after subscribing, so the handler is already in place before any result
            // arrives.
            _commonPhoneVerifyView.ShowView();
        }


        /// <summary>
        /// Follows the same flow as ClickChangePhoneBtn, but the guide text shows the account email
        /// and the call is EmailAccountBindPhone.
        /// </summary>
        internal void ClickBindPhoneBtn()
        {
            HideView();
            _commonPhoneVerifyView.SetTitleGa(_commonPhoneVerifyView.BindPhoneImageGa);
            _commonPhoneVerifyView.SetTitleText(Singleton<Localization>.Instance.GetNetLocalization("cloudsave/bind_phone", "绑定手机号"));
            var guideText = string.Format(Singleton<Localization>.Instance.GetNetLocalization("cloudsave/phone_bind_account","手机号绑定后，可以用手机号登录账号，您现在的账号是：<color=#ffc952>{0}</color>"), AccountStateManager.Instance.State.User.Email);
            _commonPhoneVerifyView.SetGuideText(guideText);

            // Hidden before subscribing for the same reason as in ClickChangePhoneBtn.
            _commonPhoneVerifyView.HideView();
            _commonPhoneVerifyView.VerifyPhoneResult += async (result, phoneNumber) =>
            {
                //result为ture 代表点击验证成功按钮
                if (result)
                {
                    var (success, msg) = await AccountSdkController.EmailAccountBindPhone(phoneNumber);
                    Debug.Log($"BindPhone result {(success, msg)}");
                    if (success)
                    {
                        EventSystem.Broadcast(NewUIEventEnum.AddUseAccount, phoneNumber);
                    }
                }
            };

            _commonPhoneVerifyView.ShowView();
        }

        private void ClickBindAppleBtn()
        {
            HideView();
            AccountStateManager.Instance?.Events.ClickBindApple();
        }

        private void ClickBindGoogleBtn()
        {
            HideView();
            AccountStateManager.Instance?.Events.ClickBindGoogle();
        }

        /// <summary>
        /// Uses +=, so every call adds one more action to the shared view. SetPhoneVerifyView must
        /// run first.
        /// </summary>
        internal void SetHideBindPhoneCallback(Action action)
        {
            _commonPhoneVerifyView.AfterHideView += action;
        }

        /// <summary>
        /// Logging out happens only in the confirm callback. If the dialog is dismissed any other
        /// way, this view stays open.
        /// </summary>
        private void ClickLogOutBtn()
        {
            Debug.Log("ClickLogOutBtn");
            string title = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/I_mul_tip6","警告");
            string content = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/confirm_logout","确定退出登录？");
            CommonUiUtil.ShowDialogWindow(AccountSdkController.ShowLoadingTransformParent, title, content, () =>
            {
                HideView();
                AccountSdkController.Logout();
            });
        }

        /// <summary>
        /// Passes the caller's DataType for the field given. Rich text is turned on so the
        /// returned string can carry markup.
        /// </summary>
        internal static void FixData(InputField inputField, string value, AccountSdkController.DataType dataType)
        {
            // With no subscriber, the field keeps the text the caller set and its rich-text
            // setting is left alone. A null or empty result also keeps the text, but rich text is
            // still turned on.
            if (FixDataString != null)
            {
                var result = FixDataString(dataType, value);
                inputField.textComponent.supportRichText = true;
                if (!string.IsNullOrEmpty(result))
                    inputField.text = result;
            }
        }

        void OnDestroy()
        {
        }

        // Start is called before the first frame update

        void Start()
        {
        
        }


        /// <summary>
        /// Scaling to zero keeps the panel invisible for the frame, so it does not appear at its
        /// old position before it is moved.
        /// </summary>
        IEnumerator AdjustBtnContentPosition()
        {
            // 在一帧后调整另一个UI的位置，解决textContent的高度和Layout计算不及时导致btnContent没动的问题
            transform.localScale = Vector3.zero;
            yield return new WaitForEndOfFrame();
        
            // The height is read only after the frame ends, when layout has finished.
            float textContentHeight = TextContent.GetComponent<RectTransform>().sizeDelta.y;
            float distance = 5; // 两个的间距
            // The new y is TextContent's y minus half its height minus 5. For example, a y of 100
            // with a height of 300 gives 100 - 150 - 5 = -55, which is 5 units below its bottom
            // edge when its pivot is centered.
            BtnContent.localPosition = new Vector3(BtnContent.localPosition.x, TextContent.localPosition.y - textContentHeight/2 - distance, 0);
            
            // The scale is restored only after the move, so the panel appears already in place.
            transform.localScale = Vector3.one;
        
        }
    }
}
