/*
 * Confirmation panel whose agree button has no effect during a countdown that starts each time the
 * panel is enabled, while disagree works at once. ShowDelayConfirm fills in the texts, callbacks
 * and button labels, then activates the object, so OnEnable starts the countdown coroutine. The
 * coroutine lowers _checkTime once per real-time second and rewrites the agree label. OnClickAgree
 * checks _checkTime, so clicks before zero are ignored. Either button hides the panel before
 * invoking its UnityEvent.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI {
    public class DelayConfirm : MonoBehaviour {
        [Header("是否需要倒计时")]
        public bool NeedDealyTime = true;
        [Header("倒计时时间")]
        public int DelayTime;
        
        [Header("描述内容")]
        public Text ContentText;
        [Header("详细内容")]
        public Text ConfirmText;
        [Header("同意按钮")]
        public Button AgreeButton;
        [Header("禁止按钮")]
        public Button DisagreeButton;
        
        public string DefaultAgreeBtnString = "是";
        public string DefaultDisAgreeBtnString = "不是";
        
        /// <summary>
        /// Seconds left before agree is accepted; 0 means it is accepted now.
        /// </summary>
        private int _checkTime;
        
        private Coroutine coroutine;

        private void Start() {
            if (AgreeButton) {
                AgreeButton.onClick.AddListener(OnClickAgree);                
            }
            if (DisagreeButton) {
                DisagreeButton.onClick.AddListener(OnClickDisagree);                
            }
            DisagreeButton.GetComponentInChildren<Text>().text = DefaultDisAgreeBtnString;
        }

        /// <summary>
        /// The countdown restarts every time the object is enabled. With no countdown, _checkTime
        /// is 0, so Agree works at once.
        /// </summary>
        private void OnEnable() {
            _checkTime = 0;
            if (NeedDealyTime && DelayTime > 0) {
                _checkTime = DelayTime;
                coroutine =StartCoroutine(ReadTimeReducing());
            }
        }

        /// <summary>
        /// Stopping here matters because _checkTime is reset in OnEnable anyway; a coroutine left
        /// running would keep rewriting the label.
        /// </summary>
        private void OnDisable() {
            if (NeedDealyTime && coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
        }

        public void OnClickAgree() {
            if (_checkTime <= 0)
            {
                gameObject.SetActive(false);
                afterAgreeClick.Invoke();
            }
        }

        public void OnClickDisagree() {
            gameObject.SetActive(false);
            afterDisagreeClick.Invoke();
        }
        
        /// <summary>
        /// WaitForSecondsRealtime ignores Time.timeScale, so the countdown runs while the game is
        /// paused. With DelayTime 3 the label reads 是(3), 是(2), 是(1), then 是.
        /// </summary>
        private IEnumerator ReadTimeReducing() {
            UpdateTimeText();
            while (_checkTime > 0) {
                yield return new WaitForSecondsRealtime(1f);
                _checkTime--;
                UpdateTimeText();
            }
            UpdateTimeText();
        }

        private void UpdateTimeText() {
            if (_checkTime > 0)
            {
                AgreeButton.GetComponentInChildren<Text>().text = $"{DefaultAgreeBtnString}({_checkTime})";                
            }
            else
            {
                AgreeButton.GetComponentInChildren<Text>().text = DefaultAgreeBtnString;                
            }
        }

        public UnityEvent afterAgreeClick;
        public UnityEvent afterDisagreeClick;

        /// <summary>
        /// DelayTime is set before SetActive(true), so OnEnable uses the new delay. If the panel is
        /// already active, OnEnable does not run again and the countdown does not restart.
        /// </summary>
        public void ShowDelayConfirm(string desc, string confirmContent, System.Action agreeAction,
            System.Action disagreeAction,int delaySeconds,string agreeBtnString,string disagreeBtnString) {
            DelayTime = delaySeconds;
            if (ContentText != null) {
                ContentText.text = desc;                
            }

            if (ConfirmText != null) {
                ConfirmText.text = confirmContent;                
            }

            if (AgreeButton) {
                // RemoveAllListeners drops only runtime listeners, so a second call replaces the
                // earlier callbacks instead of stacking them; inspector-assigned listeners still
                // fire.
                afterAgreeClick.RemoveAllListeners();
                afterAgreeClick.AddListener((() => { agreeAction(); }));
            }

            if (DisagreeButton) {
                afterDisagreeClick.RemoveAllListeners();
                afterDisagreeClick.AddListener((() => { disagreeAction(); }));
            }
            DefaultAgreeBtnString = agreeBtnString;
            DefaultDisAgreeBtnString = disagreeBtnString;
            AgreeButton.GetComponentInChildren<Text>().text = agreeBtnString;
            DisagreeButton.GetComponentInChildren<Text>().text = disagreeBtnString;
            gameObject.SetActive(true);
        }
    }
}
