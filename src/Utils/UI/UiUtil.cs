/*
 * UI helpers: a loading overlay kept unique per parent by the child name ui_loading and removed by
 * its RGAutoDestory, wrappers around UIWindowDialog, InputField masking toggles, and small
 * component and text-length helpers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI {
    public static class UiUtil {
        const string uiLoadingPath = "AccountSdkPrefabs/ui_loading";

        public static void ShowLoadingWindow(Transform parent, float destroyTime = 3f) {
            // Transform.Find with a plain name looks only at direct children, so an overlay deeper
            // in the hierarchy is not found.
            var ga = parent.Find("ui_loading");
            if (!ga) {
                var loading = UnityEngine.Object.Instantiate(Singleton<ResourcesHelper>.Instance.Load<GameObject>(uiLoadingPath), parent);
                var autoDestroy = loading.GetComponent<RGAutoDestory>();
                // Scheduling here means the component's own Start call finds a destroy pending and
                // leaves this timing unchanged.
                autoDestroy.CancelDestroy();
                autoDestroy.d_time = destroyTime;
                autoDestroy.OnTaken();
                // Instantiate names the copy with a "(Clone)" suffix; renaming lets later Find
                // calls locate it.
                loading.name = "ui_loading";
                loading.transform.SetParent(parent, false);
                loading.transform.SetAsLastSibling();
            }
            else {
                // An existing overlay gets its timer restarted. A call with 3 s made 2 s into an
                // earlier 3 s timer keeps the overlay until 3 s from now.
                var autoDestroy = ga.GetComponent<RGAutoDestory>();
                autoDestroy.CancelDestroy();
                autoDestroy.d_time = destroyTime;
                autoDestroy.OnTaken();
            }
        }

        public static void HideLoadingWindow(Transform parent) {
            var ga = parent.Find("ui_loading");
            if (ga) {
                UnityEngine.Object.Destroy(ga.gameObject);
            }
        }

        public static UIWindowDialog ShowDialogWindow(Transform parent, string title, string content,
            Action onConfirm, Action onCancel,CommonUiUtil.DialogOption hideConfirmOrCancel = CommonUiUtil.DialogOption.Both) {
            return UIWindowDialog.ShowDialog(parent, title,content, onConfirm, onCancel,hideConfirmOrCancel);
        }

        public static UIWindowDialog ShowDialogWindow(Transform parent, string title, string content,
            (string, Action) onConfirm, (string, Action) onCancel) {
            return UIWindowDialog.ShowNewDialog(parent, title, content, onConfirm, onCancel);
        }
        
        /**
         * 修改InputField为不可见
         */
        public static void SetInputFieldInvisible(this InputField inputField)
        {
           inputField.inputType = InputField.InputType.Password;
           inputField.contentType = InputField.ContentType.Password;
           var str = inputField.text;
           // The text is reassigned through an empty value so the field redraws with the new
           // content type; the value itself is unchanged.
           inputField.text = string.Empty;
           inputField.text = str;
        }
        
        /**
         * 修改InputField为可见
         */
        public static void SetInputFieldVisible(this InputField inputField)
        {
            inputField.inputType = InputField.InputType.Standard;
            inputField.contentType = InputField.ContentType.Standard;
            var str = inputField.text;
            // Same reassignment as in SetInputFieldInvisible, here to reveal the plain text.
            inputField.text = string.Empty;
            inputField.text = str;
        }
        
        /// <summary>
        /// Returns the existing component, or adds one and returns that, so callers always receive
        /// a component.
        /// </summary>
        public static T GetOrAddComponent<T>(this Transform transform) where T : Component
        {
            var cp = transform.GetComponent<T>();
            if (cp == null) {
                cp = transform.gameObject.AddComponent<T>();
            }
            return cp;
        }

        /// <summary>
        /// Truncates to at most length characters before assigning. For example, "123456" with
        /// length 4 sets "1234". A byte caps the limit at 255, and null data throws.
        /// </summary>
        public static void LimitInputFieldLength(InputField inputField, string data, byte length)
        {
            if (data.Length > length)
            {
                data = data.Substring(0, length);
            }

            inputField.text = data;
        }
    }
}
