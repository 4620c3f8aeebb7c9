/*
 * Shows the saved list of used accounts in a Unity Dropdown, most recent first, and passes the
 * chosen account text to listeners. InitView wires the dropdown's value event and fills the
 * options from the shared account cache. It also subscribes to login results, so a successful
 * login moves the last login account to the front, and attaches a remove component to the template
 * item's button. OnSelect copies the current option into TargetInputField, and OnDestroy drops the
 * login subscription.
 */
using BraroNia.Services.Accounts.Localize;
using System;
using System.Collections.Generic;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;
using UnityEngine;
using UnityEngine.UI;
using BraroNia.Services.Accounts.Utils.UI;
using Localization = BraroNia.Services.Accounts.Localize.Localization;
using UnityEngine.EventSystems;


namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class AccountDropdown : BaseUIView, ISelectHandler
    {
        /// <summary>
        /// Receives the option's text, not its index.
        /// </summary>
        public Action<string> OnValueChange;
        public InputField TargetInputField;
        private Dropdown accountsDropdown;

        internal void AddAccount(string account)
        {
            // Removing before inserting at index 0 keeps each account once and moves it to the
            // front: with [a, b, c], AddAccount("c") gives [c, a, b]. The list is then saved and
            // the options are rebuilt.
            AccountStateManager.Instance.Cache.UsedAccounts.Remove(account);
            AccountStateManager.Instance.Cache.UsedAccounts.Insert(0, account);
            AccountStateManager.Instance.Cache.SaveUsedAccounts();
            ViewLoadAccounts();
        }

        private void RemoveAccount(string account)
        {
            AccountStateManager.Instance.Cache.UsedAccounts.Remove(account);
            AccountStateManager.Instance.Cache.SaveUsedAccounts();
            ViewLoadAccounts();
        }

        private void ViewLoadAccounts()
        {
            // Options are cleared first, so an empty or null list leaves the dropdown empty rather
            // than showing old entries.
            accountsDropdown.ClearOptions();

            if (AccountStateManager.Instance.Cache.UsedAccounts != null && AccountStateManager.Instance.Cache.UsedAccounts.Count > 0)
            {
                accountsDropdown.AddOptions(AccountStateManager.Instance.Cache.UsedAccounts);
                accountsDropdown.RefreshShownValue();
                // The template is 50 units tall per account, capped at 150: 2 accounts give 100,
                // and 5 accounts give 250, which is cut to 150.
                int height = AccountStateManager.Instance.Cache.UsedAccounts.Count * 50;
                height = height > 150 ? 150 : height;
                accountsDropdown.transform.Find("Template").GetComponent<RectTransform>().sizeDelta = new Vector2(0, height);
            }
        }

        private void OnDropdownValueChanged(int value)
        {
            Debug.Log("OnDropdownValueChanged:" + accountsDropdown.options[value].text);
            OnValueChange?.Invoke(accountsDropdown.options[value].text);
        }

        private void LoginResult(IResult<AccountSuccessResult, Failure<AccountFailResult>> result)
        {
            if (result.IsOk())
            {
                AddAccount(AccountStateManager.Instance.State.View.LastLoginAccount);
            }
        }

        
        public override void InitView()
        {
            // The Dropdown must sit on this same GameObject. The other methods use
            // accountsDropdown, so InitView has to run before them.
            accountsDropdown = transform.GetComponent<Dropdown>();
            accountsDropdown.onValueChanged.AddListener(OnDropdownValueChanged);

            ViewLoadAccounts();

            SdkEvents.LoginResultAction += LoginResult;

            // 为模版的item添加移除删除按钮
            accountsDropdown.template.Find("Viewport/Content/Item/Button").
                GetOrAddComponent<DropDownItemRemove>().SetDropDown(accountsDropdown);
            
            base.InitView();
        }

        public void InvokeFirstValue()
        {
            // Initializes lazily. If there are options, the first one is raised through the
            // dropdown's own event, which reaches OnDropdownValueChanged, and is also raised
            // directly on OnValueChange.
            if (!hasInitView)
                InitView();
            if (accountsDropdown.options.Count > 0)
            {
                accountsDropdown.onValueChanged.Invoke(0);
                Debug.Log("InvokeFirstValue:" + accountsDropdown.options[0].text);
                OnValueChange?.Invoke(accountsDropdown.options[0].text);
            }
        }

        public void OnDestroy()
        {
            SdkEvents.LoginResultAction -= LoginResult;
        }

        /// <summary>
        /// Runs when the event system selects this object. With no options, the input field is left
        /// as it is.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (accountsDropdown.options.Count > 0)
            {
                TargetInputField.text = accountsDropdown.options[accountsDropdown.value].text;
            }
        }
    }
}
