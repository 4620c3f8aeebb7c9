/*
 * Exposes the general UI services the account module needs as static events that the host
 * subscribes to: loading indicators, dialogs, short messages, URL opening, quit hooks and scene
 * switching. Each wrapper checks for a subscriber, invokes it with its arguments, and logs through
 * LogHelper any exception the handler throws instead of letting it escape. With no subscriber,
 * every call is a silent no-op, so nothing appears on screen unless the host has wired these
 * events up.
 */
using System;
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils
{
    public static class CommonUiUtil
    {
        /// <summary>
        /// Passed unchanged to the ShowDialogAction handler to choose which buttons it shows. The
        /// numeric values are fixed explicitly, and Both is the default in ShowDialogWindow.
        /// </summary>
        public enum DialogOption
        {
            Both = 0, //双按钮
            OnlyDisAgreeBtn = 1, //单取消按钮
            OnlyAgreeBtn = 2,    //单确认按钮
        }


        /// <summary>
        /// 显示加载窗口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="extra"></param>
        /// <param name="destoryTime"></param>
        public static event Action<object, float,string> ShowLoadingAction;
        /// <summary>
        /// T only lets any caller value be passed; it reaches the handler as object, so value types
        /// are boxed. destoryTime defaults to 3 and extra to an empty string, and how either is
        /// used is up to the handler.
        /// </summary>
        public static void ShowLoadingWindow<T>(T t, float destoryTime = 3f, string extra = "")
        {
            try
            {
                if (ShowLoadingAction != null)
                    ShowLoadingAction(t, destoryTime,extra);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"ShowLoadingWindow Get Err:{e}");
            }

        }
        /// <summary>
        /// 关闭加载窗口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        public static event Action<object> HideLoadingAction;
        /// <summary>
        /// Takes the same kind of first argument as ShowLoadingWindow and passes it on as object;
        /// which window it closes is decided by the handler.
        /// </summary>
        public static void HideLoadingWindow<T>(T t)
        {
            try
            {
                if (HideLoadingAction != null)
                    HideLoadingAction(t);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"HideLoadingWindow Get Err:{e}");
            }
        }

        /// <summary>
        /// 显示提示窗口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="onConfirm"></param>
        /// <param name="onCancel"></param>
        public static event Action<object, string, string, Action, Action,DialogOption> ShowDialogAction;
        /// <summary>
        /// onCancel defaults to null and hideConfirmOrCancel to Both. All six values go to the
        /// handler unchanged, and the handler decides how a null callback is treated.
        /// </summary>
        public static void ShowDialogWindow<T>(T t, string title, string content, Action onConfirm, Action onCancel = null, DialogOption hideConfirmOrCancel = DialogOption.Both)
        {
            try
            {
                if (ShowDialogAction != null)
                    ShowDialogAction(t, title, content, onConfirm, onCancel,hideConfirmOrCancel);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"ShowDialogAction Get Err:{e}");
            }
        }
        
        public static event Action<string, string, ValueTuple<string, Action>, ValueTuple<string, Action>> ShowNewDialogAction;
        /// <summary>
        /// Each tuple pairs a button label with that button's callback, so the caller sets the
        /// button text directly instead of choosing a DialogOption. Unlike ShowDialogWindow, no
        /// leading caller value is passed.
        /// </summary>
        public static void ShowNewDialogWindow(string title, string content, ValueTuple<string, Action> btnStr2OnConfirm, ValueTuple<string, Action> btnStr2OnCancel)
        {
            try
            {
                if (ShowNewDialogAction != null)
                    ShowNewDialogAction(title, content, btnStr2OnConfirm, btnStr2OnCancel);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"ShowNewDialogWindow Get Err:{e}");
            }
        }
        /// <summary>
        /// 显示提示信息
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="msg"></param>
        /// <param name="seconds"></param>
        public static event Action<object, string, float> ShowMsgAction;
        /// <summary>
        /// seconds defaults to 4, and like the other arguments it is passed to the handler
        /// unchanged.
        /// </summary>
        public static void ShowMsg<T>(T t, string msg, float seconds = 4f)
        {
            try
            {
                if (ShowMsgAction != null)
                    ShowMsgAction(t, msg, seconds);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"ShowMsg Get Err:{e}");
            }
          
        }

        /// <summary>
        /// 修改短信验证码等待时长
        /// </summary>
        /// <param name="waitSeconds"></param>
        public static event Action<float> WaitSmsTextAction;
        /// <summary>
        /// Only forwards the new wait length; the countdown itself is run elsewhere, for example by
        /// CloudSaveUiUtil.ShowIntervalBtnText with its own seconds argument.
        /// </summary>
        public static void SetWaitSmsText(float waitSeconds)
        {
            try
            {
                if (WaitSmsTextAction != null)
                    WaitSmsTextAction(waitSeconds);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"SetWaitSmsText Get Err:{e}");
            }
        }

        /// <summary>
        /// 打开指定网址
        /// </summary>
        /// <param name="url"></param>
        public static event Action<string> OpenUrlAction;
        /// <summary>
        /// Forwards the url as given, with no validation or encoding.
        /// </summary>
        public static void OpenUlr(string url)
        {
            try
            {
                if (OpenUrlAction != null)
                    OpenUrlAction(url);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"OpenUlr Get Err:{e}");
            }
        }

        /// <summary>
        /// 添加退出应用前置检测
        /// </summary>
        /// <param name="action"></param>
        public static event Action<Action> FocusCheckAction;
        /// <summary>
        /// Nothing is stored here. The subscriber is responsible for keeping the action, so with no
        /// subscriber the action is simply dropped.
        /// </summary>
        public static void AddFocusCheckAction(Action action)
        {
            try
            {
                if (FocusCheckAction != null)
                    FocusCheckAction(action);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"AddFocusCheckAction Get Err:{e}");
            }

        }

        /// <summary>
        /// 退出应用前回调
        /// </summary>
        public static event Action ApplicationQuit;
        /// <summary>
        /// This static class is not a MonoBehaviour, so Unity never calls this method by itself; it
        /// runs only when some code calls it explicitly.
        /// </summary>
        public static void OnApplicationQuit()
        {
            try
            {
                if (ApplicationQuit != null)
                    ApplicationQuit();
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"ApplicationQuit Get Err:{e}");
            }

        }

        /// <summary>
        /// 打开场景
        /// </summary>
        /// <param name="sceneName"></param>  
        public static event Action<string> OpenScene;
        /// <summary>
        /// The scene name is passed to the handler as given; loading the scene is entirely the
        /// handler's job.
        /// </summary>
        public static void OnOpenScene(string sceneName)
        {
            try
            {
                if (OpenScene != null)
                    OpenScene(sceneName);
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"OpenScene Get Err:{e}");
            }

        }

    }
}
