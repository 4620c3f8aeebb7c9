/*
 * Decouples the cloud-save account flow from its views. Code elsewhere subscribes to the static
 * events here, and callers raise them through the On* methods, which catch and log any exception a
 * handler throws. It also runs the SMS resend countdown on a button as a MEC coroutine. The
 * coroutine disables the button, updates a localized label once per whole second, and restores the
 * button when time runs out, or stops if the button is destroyed. AddLocalize forwards a Text and
 * a term to whichever handler is subscribed.
 */
using BraroNia.Services.Accounts.MEC;
using System;
using System.Collections.Generic;
using BraroNia.Services.Accounts.Localize;
using UnityEngine;
using UnityEngine.UI;
using Localization = BraroNia.Services.Accounts.Localize.Localization;

namespace BraroNia.Services.Accounts.Utils
{
    public static class CloudSaveUiUtil
    {
        public static event Action<string> AddAccountViewAction;
        public static event Action<Action> OpenBindPhoneViewAction;
        public static event Action HideBindPhoneViewAction;
        public static event Action<string> SetRegisteViewAccountAction;
        public static event Action OpenLoginViewAction;
        public static event Action PasswordDiffAction;

        /// <summary>
        /// With no subscriber, the null-conditional call does nothing. A handler's exception is
        /// logged here instead of reaching the caller, but handlers after it in the multicast chain
        /// are then skipped.
        /// </summary>
        public static void OnAddAccountViewAction(string account)
        {
            try
            {
                AddAccountViewAction?.Invoke(account);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"AddAccountViewAction Get Err:{e}");
            }
        }

        /// <summary>
        /// The callback is handed to the subscriber untouched, and whether or when it runs is up to
        /// that handler.
        /// </summary>
        public static void OnOpenBindPhoneViewAction(Action callback)
        {
            try
            {
                OpenBindPhoneViewAction?.Invoke(callback);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"OpenBindPhoneViewAction Get Err:{e}");
            }
        }

        public static void OnSetRegisteViewAccountAction(string account)
        {
            try
            {
                SetRegisteViewAccountAction?.Invoke(account);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"SetRegisteViewAccountAction Get Err:{e}");
            }
        }

        public static void OnOpenLoginViewAction()
        {
            try
            {
                OpenLoginViewAction?.Invoke();
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"OpenLoginViewAction Get Err:{e}");
            }
        }

        public static void OnPasswordDiffAction()
        {
            try
            {
                PasswordDiffAction?.Invoke();
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"PasswordDiffAction Get Err:{e}");
            }
        }



        public static void ShowIntervalBtnText(float seconds, Button SendSMSCodeBtn,
            Text showIntervalText = null, Sprite ShowSendSmsSprite = null, Sprite HideSendSmsSprite = null)
        {
            // Returns at once while the countdown continues in the MEC scheduler, one step per
            // frame, so the button is still disabled when this call returns.
            Timing.RunCoroutine(IntervalBtnText(seconds, SendSMSCodeBtn, showIntervalText, ShowSendSmsSprite, HideSendSmsSprite));
        }

        private static IEnumerator<float> IntervalBtnText(float seconds, Button SendSMSCodeBtn,
            Text showIntervalText = null, Sprite ShowSendSmsSprite = null, Sprite HideSendSmsSprite = null)
        {
            if (HideSendSmsSprite != null )
            {
                SendSMSCodeBtn.image.sprite = HideSendSmsSprite;
            }
            SendSMSCodeBtn.interactable = false;
            var time = seconds;
            // Recorded before the fallback below replaces showIntervalText, because the end state
            // depends on it. A caller-supplied label is hidden afterwards, while the button's own
            // label stays visible and is reset.
            var hasOriginIntervalText = showIntervalText != null;
            if (showIntervalText == null) // 未指定倒计时时的Text组件 使用按钮的组件
            {
                showIntervalText = SendSMSCodeBtn.GetComponentInChildren<Text>();
            }
            showIntervalText.gameObject.SetActive(true);
            
                
            while (time > 0)
            {
                var oldtime = (int)time;
                time -= Time.deltaTime;
                var currentTime = (int)time;
                // The label changes only when the integer part of time drops, and it shows
                // (int)time + 1. With seconds = 60, the first frame takes time to about 59.98;
                // oldtime 60 and currentTime 59 differ, so it shows 60, and it shows 59 only once
                // time falls below 59, a full second later. With a start of 3.5, the label keeps
                // its earlier text until time drops below 3.
                if (oldtime - currentTime > 0)
                {
                    //因为 正常情况下，倒计时数字显示是 秒整数显示，至第二秒倒计时显示时，实际通过deltaTime 计算 还剩 1.009 到 0.098 秒之间。
                    //文本数字处理上，略微调整，实际倒计时结果一样，但是文本整数变化是 时间走满 一秒变化，体验更好。
                    showIntervalText.text = string.Format(Localization.Instance.GetNetLocalization("cloudsave/reget_sms", "({0})秒后重新获取"), (int)time + 1);
                }

                yield return Timing.WaitForOneFrame;
                // Unity's overloaded equality reports a destroyed Button as null, so the coroutine
                // ends quietly if the view is torn down mid-countdown.
                if (SendSMSCodeBtn == null) yield break;
            }
            if (ShowSendSmsSprite != null)
            {
                SendSMSCodeBtn.image.sprite = ShowSendSmsSprite;
            }

            SendSMSCodeBtn.interactable = true;
            showIntervalText.gameObject.SetActive(!hasOriginIntervalText);
            // Here time is zero or slightly negative, so (int)time + 1 is 1; the value only shows
            // if the localized template contains a placeholder.
            if (!hasOriginIntervalText)
            {
                //请重置文本
                showIntervalText.text = string.Format(Localization.Instance.GetNetLocalization("cloudsave/send_sms", "获取验证码"), (int)time + 1);
            }
        }

        public static event Action<Text, string> AddLocalizeAction;

        /// <summary>
        /// Extension method on Text. Unlike the On* raisers it has no try/catch, so a handler's
        /// exception reaches the caller.
        /// </summary>
        public static void AddLocalize(this Text text, string term)
        {
            AddLocalizeAction?.Invoke(text, term);
        }
    }
}
