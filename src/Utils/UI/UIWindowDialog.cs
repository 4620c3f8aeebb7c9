/*
 * Builds a modal dialog from a prefab and wires up its title, message text and two buttons. Awake
 * looks up each child element by hierarchy path and attaches both click handlers. The static
 * ShowNewDialog and ShowDialog methods create the prefab under a parent, rely on those fields
 * already being filled, then set the text, alignment, callbacks and which buttons are visible.
 * Either button runs its callback, if one is set, and then destroys the dialog. The public setters
 * return the same instance, so calls can be chained after the dialog is created.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI {
    public class UIWindowDialog : MonoBehaviour {
        public Image titleImage;

        public Text titleText;

        public Text contentText;

        public Action onConfirm;

        public Action onCancel;

        public Button AgreeBtn;

        public Button DisAgreeBtn;

        public Image Background;

        public Sprite ErrSprite;

        public Sprite NormalSprite;

        /// <summary>
        /// The prefab must contain these exact child paths; if one is missing, Find returns null
        /// and the GetComponent call throws.
        /// </summary>
        private void Awake() {
            Background = transform.Find("DialogContent").GetComponent<Image>();
            titleText = transform.Find("DialogContent/Title").GetComponent<Text>();
            titleImage = titleText.transform.Find("Image").GetComponent<Image>();
            contentText = transform.Find("DialogContent/Content").GetComponent<Text>();
            AgreeBtn = transform.Find("DialogContent/Btns/AgreeBtn").GetComponent<Button>();
            DisAgreeBtn = transform.Find("DialogContent/Btns/DisAgreeBtn").GetComponent<Button>();
            AgreeBtn.onClick.AddListener(OnClickConfirm);
            DisAgreeBtn.onClick.AddListener(OnClickCancel);
        }

        /// <summary>
        /// A null callback is skipped, but the dialog is still destroyed, so a button with no
        /// callback just closes it.
        /// </summary>
        private void OnClickConfirm() {
            if (onConfirm != null) onConfirm();
            Destroy(this.gameObject);
        }

        private void OnClickCancel() {
            if (onCancel != null) onCancel();
            Destroy(this.gameObject);
        }

        public UIWindowDialog SetTitleImage(Sprite sprite, bool imageActive)
        {
            titleImage.sprite = sprite;
            titleImage.gameObject.SetActive(imageActive);
            return this;
        }

        public UIWindowDialog SetBackground(Sprite sprite)
        {
            Background.sprite = sprite;
            return this;
        }
        
        
        public UIWindowDialog SetTitleActive(bool titleActive)
        {
            titleText.gameObject.SetActive(titleActive);
            return this;
        }

        public UIWindowDialog SetTitleText(string text, float lineSpace = 1.0f)
        {
            titleText.text = text;
            titleText.lineSpacing = lineSpace;
            return this;
        }
        public UIWindowDialog SetContentText(string text, float lineSpace = 1.0f)
        {
            contentText.text = text;
            contentText.lineSpacing = lineSpace;
            return this;
        }

        public UIWindowDialog SetContentAnchor(TextAnchor anchor)
        {
            contentText.alignment = anchor;
            return this;
        }
        
        /// <summary>
        /// Only the width changes; the current height is read back and kept, so 800 on a 600x400
        /// background gives 800x400.
        /// </summary>
        public UIWindowDialog SetBgWidth(float width = 800)
        {
            Background.GetComponent<RectTransform>().sizeDelta = new Vector2(width, Background.GetComponent<RectTransform>().sizeDelta.y);
            return this;
        }

        /// <summary>
        /// Each tuple holds a button label and that button's callback.
        /// </summary>
        public static UIWindowDialog ShowNewDialog(
            Transform parent, string title, string content, 
            (string, Action) onConfirm, (string, Action) onCancel)
        {
            var go = UnityEngine.Object.Instantiate(
                Singleton<ResourcesHelper>.Instance.Load<GameObject>("AccountSdkPrefabs/window_dialog"), parent);
            var dialog = go.GetComponent<UIWindowDialog>();
            // This turns the two-character sequence backslash-n into a real line break, so titles
            // stored with escaped newlines show on separate lines.
            dialog.titleText.text = title.Replace("\\n", "\n");
            dialog.contentText.text = content.Replace("\\n", "\n");
            // The length is counted after the newline replacement, so each break counts as one
            // character: 30 characters align middle-left, and 28 or fewer stay centred.
            if (dialog.contentText.text.Length > 28)
            {
                dialog.contentText.alignment = TextAnchor.MiddleLeft;
            }
            else
            {
                dialog.contentText.alignment = TextAnchor.MiddleCenter;
            }
            dialog.onConfirm = onConfirm.Item2;
            dialog.onCancel = onCancel.Item2;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            
            dialog.AgreeBtn.GetComponentInChildren<Text>().text = onConfirm.Item1;
            dialog.DisAgreeBtn.GetComponentInChildren<Text>().text = onCancel.Item1;
            // A null or empty label hides that button, so passing an empty label for cancel leaves
            // only the confirm button.
            dialog.AgreeBtn.gameObject.SetActive(!string.IsNullOrEmpty(onConfirm.Item1));
            dialog.DisAgreeBtn.gameObject.SetActive(!string.IsNullOrEmpty(onCancel.Item1));
            return dialog;
        }
        
        public static UIWindowDialog ShowDialog(
            Transform parent, string title, string content, 
            Action onConfirm, Action onCancel, 
            CommonUiUtil.DialogOption hideConfirmOrCancel = CommonUiUtil.DialogOption.Both)
        {
            var go = UnityEngine.Object.Instantiate(
                Singleton<ResourcesHelper>.Instance.Load<GameObject>("AccountSdkPrefabs/window_dialog"), parent);
            //修复 有多个对话框时，对话框层级问题
            go.transform.SetAsLastSibling();
            var dialog = go.GetComponent<UIWindowDialog>();
            dialog.titleText.text = title.Replace("\\n", "\n");
            dialog.contentText.text = content.Replace("\\n", "\n");
            if (dialog.contentText.text.Length > 28)
            {
                dialog.contentText.alignment = TextAnchor.MiddleLeft;
            }
            else
            {
                dialog.contentText.alignment = TextAnchor.MiddleCenter;
            }
            dialog.onConfirm = onConfirm;
            dialog.onCancel = onCancel;
            
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            // Any other option value, including Both, leaves both buttons visible.
            if (hideConfirmOrCancel == CommonUiUtil.DialogOption.OnlyDisAgreeBtn)
            {
                dialog.AgreeBtn.gameObject.SetActive(false);
            } else if (hideConfirmOrCancel == CommonUiUtil.DialogOption.OnlyAgreeBtn)
            {
                dialog.DisAgreeBtn.gameObject.SetActive(false);
            }
            return dialog;
        }
    }
}
