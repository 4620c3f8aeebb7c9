/*
 * Drives the SDK's UI pieces under its cloud-save canvas: UiUtil dialogs, the loading window, the
 * long-touch explanation on the account view, UITrick, SimpleAnimator and DelayConfirm. Timed
 * behaviour is checked with Thread.Sleep and TestHost.WaitUntil, which takes a condition and a
 * limit in milliseconds. Callbacks append to a shared string, so each assertion shows which
 * actions ran and in what order. A destroyed Unity object compares as false, which is how closed
 * dialogs are detected.
 */
using System.Linq;
using System.Threading;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Sdk.UI;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Accounts.Tests
{
    /// <summary>Dialogs, the loading window and the small widgets, under the SDK's canvas.</summary>
    public class DialogWidgetTests
    {
        private static Transform Canvas => AccountSdkUIFacade.GetCloudSaveCanvas();

        /// <summary>Children by name without Transform.Find, which would make a missing one.</summary>
        private static int Children(Transform parent, string name)
        {
            // Counting runs under UnityEngine.Object.SceneLock, so the child list is not read
            // while another holder of that lock changes it.
            lock (UnityEngine.Object.SceneLock)
            {
                return Enumerable.Range(0, parent.childCount).Count(i => parent.GetChild(i).name == name);
            }
        }

        private static string Label(Button button) => button.GetComponentInChildren<Text>().text;

        [Fact]
        public void DialogsShowTheirButtonsByOptionAndRunTheChosenAction()
        {
            TestHost.Bootstrap();
            var ran = "";
            // The title holds a backslash and n as two characters; the dialog shows them as a line
            // break.
            var both = UiUtil.ShowDialogWindow(Canvas, "Title\\nTwo", "short", () => ran += "agree", () => ran += "cancel");
            Assert.Equal("Title\nTwo", both.titleText.text);
            // Short content is centred, while the 29-character content below is left-aligned.
            Assert.Equal(TextAnchor.MiddleCenter, both.contentText.alignment);
            Assert.True(both.AgreeBtn.gameObject.activeSelf && both.DisAgreeBtn.gameObject.activeSelf);
            both.AgreeBtn.onClick.Invoke();
            Assert.Equal("agree", ran);
            // After a button runs its action the dialog destroys itself, so the object compares as
            // false.
            Assert.False(both);

            var cancelOnly = UiUtil.ShowDialogWindow(Canvas, "t", new string('x', 29), () => ran += "!", () => ran += "+cancel",
                CommonUiUtil.DialogOption.OnlyDisAgreeBtn);
            Assert.Equal(TextAnchor.MiddleLeft, cancelOnly.contentText.alignment);
            Assert.False(cancelOnly.AgreeBtn.gameObject.activeSelf);
            cancelOnly.DisAgreeBtn.onClick.Invoke();
            Assert.Equal("agree+cancel", ran);
            Assert.False(cancelOnly);

            // Null actions are allowed; pressing the button still closes the dialog.
            var agreeOnly = UiUtil.ShowDialogWindow(Canvas, "t", "c", null, null, CommonUiUtil.DialogOption.OnlyAgreeBtn);
            Assert.True(agreeOnly.AgreeBtn.gameObject.activeSelf && !agreeOnly.DisAgreeBtn.gameObject.activeSelf);
            agreeOnly.AgreeBtn.onClick.Invoke();
            Assert.False(agreeOnly);

            // In the label-and-action form, a button shows its label, and an empty label hides
            // that button.
            var labelled = UiUtil.ShowDialogWindow(Canvas, "t", "c", ("OK", () => ran = "ok"), ("", () => ran = "no"));
            Assert.Equal("OK", Label(labelled.AgreeBtn));
            Assert.False(labelled.DisAgreeBtn.gameObject.activeSelf);
            labelled.AgreeBtn.onClick.Invoke();
            Assert.Equal("ok", ran);
            Assert.False(labelled);
        }

        [Fact]
        public void LoadingWindowDestroysItselfAfterItsTimeOrWhenHidden()
        {
            TestHost.Bootstrap();
            var parent = AccountSdkController.ShowLoadingTransformParent;
            CommonUiUtil.ShowLoadingWindow(parent, 0.5f);
            // A second call while one window is shown adds no second window.
            CommonUiUtil.ShowLoadingWindow(parent, 0.5f);
            Assert.Equal(1, Children(Canvas, "ui_loading"));
            // At 200 ms the 0.5 s window is still there; it is expected to be gone within two
            // seconds.
            Thread.Sleep(200);
            Assert.Equal(1, Children(Canvas, "ui_loading"));
            Assert.True(TestHost.WaitUntil(() => Children(Canvas, "ui_loading") == 0, 2000));

            CommonUiUtil.ShowLoadingWindow(parent, 10f);
            Assert.Equal(1, Children(Canvas, "ui_loading"));
            // Hiding removes the window at once, long before its 10 s time runs out.
            CommonUiUtil.HideLoadingWindow(parent);
            Assert.Equal(0, Children(Canvas, "ui_loading"));
        }

        [Fact]
        public void LongTouchShowsTheExplanationWhileHeld()
        {
            var sdk = TestHost.Bootstrap();
            sdk.ShowAccountData();
            // Passing true also finds the view when it is inactive.
            var view = AccountSdkUIFacade.GetAccountSdkUIFacade().GetComponentsInChildren<AccountInformationView>(true)[0];
            var icon = view.DeviceIdExplainLongTouch.transform.Find("Image/Image").gameObject;
            // Null event data is accepted. The explanation appears some time after the press,
            // hence WaitUntil, and it replaces the icon until release.
            view.DeviceIdExplainLongTouch.OnPointerDown(null);
            Assert.True(TestHost.WaitUntil(() => view.ExplainText.gameObject.activeSelf));
            Assert.Equal("用于标识你的设备码", view.ExplainText.text);
            Assert.False(icon.activeSelf);
            view.DeviceIdExplainLongTouch.OnPointerUp(null);
            Assert.False(view.ExplainText.gameObject.activeSelf);
            Assert.True(icon.activeSelf);
        }

        [Fact]
        public void ATapShorterThanALongTouchShowsNoExplanation()
        {
            var sdk = TestHost.Bootstrap();
            sdk.ShowAccountData();
            var view = AccountSdkUIFacade.GetAccountSdkUIFacade().GetComponentsInChildren<AccountInformationView>(true)[0];
            view.DeviceIdExplainLongTouch.OnPointerDown(null);
            // A 150 ms hold is expected to be shorter than a long touch, so release comes before
            // any explanation and the icon stays.
            Thread.Sleep(150);
            var shown = view.ExplainText.gameObject.activeSelf;
            view.DeviceIdExplainLongTouch.OnPointerUp(null);
            Assert.False(shown);
            Assert.True(view.DeviceIdExplainLongTouch.transform.Find("Image/Image").gameObject.activeSelf);
        }

        [Fact]
        public void UITrickTogglesItsObjectAndPasswordFieldsAndSimpleAnimatorCyclesSprites()
        {
            TestHost.Bootstrap();
            var go = new GameObject("widgets");
            try
            {
                var trick = go.AddComponent<UITrick>();
                var field = go.transform.Find("Field").GetComponent<InputField>();
                field.text = "secret";
                trick.ClearOrCipherInputField = new[] { field };
                trick.ClickSprite = Resources.Load<Sprite>("click");
                // Each click toggles the state. The first shows ShowOrHideGa, turns the password
                // fields into plain text and sets the click sprite; the second undoes all three.
                trick.button.onClick.Invoke();
                Assert.True(trick.ShowOrHideGa.activeSelf);
                Assert.Equal(InputField.ContentType.Standard, field.contentType);
                Assert.Equal(trick.ClickSprite, trick.SpriteImage.sprite);
                trick.button.onClick.Invoke();
                Assert.False(trick.ShowOrHideGa.activeSelf);
                Assert.Equal(InputField.ContentType.Password, field.contentType);
                // A third click turns it on again, and disabling the component returns it to
                // Unclick while the field keeps its text.
                trick.button.onClick.Invoke();
                trick.enabled = false;
                Assert.Equal(UITrick.State.Unclick, trick.MyState);
                Assert.Equal("secret", field.text);

                var animated = go.transform.Find("Animated").gameObject;
                // The object stays inactive while the animator is added, so its sprites and
                // interval are set before it starts; activating it starts the cycle.
                animated.SetActive(false);
                var animator = animated.AddComponent<SimpleAnimator>();
                Sprite first = Resources.Load<Sprite>("first"), second = Resources.Load<Sprite>("second");
                animator.sprites = new[] { first, second };
                animator.interval = 0.05f;
                animated.SetActive(true);
                Assert.True(TestHost.WaitUntil(() => animator.image.sprite == second, 1000));
                // Seeing first again after second shows the sprites wrap around instead of
                // stopping on the last one.
                Assert.True(TestHost.WaitUntil(() => animator.image.sprite == first, 1000));
            }
            finally
            {
                // The object is destroyed in finally, so a failed assertion does not leave it in
                // the scene.
                Object.Destroy(go);
            }
        }

        [Fact]
        public void DelayConfirmShowsCountsDownAndRunsTheGivenActions()
        {
            TestHost.Bootstrap();
            var go = new GameObject("delay_confirm");
            go.SetActive(false);
            // The component sits on an inactive object; ShowDelayConfirm is expected to activate
            // it.
            var confirm = go.AddComponent<DelayConfirm>();
            var ran = "";
            try
            {
                confirm.ShowDelayConfirm("desc", "detail", () => ran += "agree", () => ran += "disagree", 1, "Yes", "No");
                Assert.True(go.activeSelf);
                Assert.Equal(("desc", "detail"), (confirm.ContentText.text, confirm.ConfirmText.text));
                // With a one-second countdown, the agree label shows the seconds left in brackets,
                // while the disagree label stays plain.
                Assert.Equal(("Yes(1)", "No"), (Label(confirm.AgreeButton), Label(confirm.DisagreeButton)));
                Thread.Sleep(100);
                // A click during the countdown is ignored and runs nothing.
                confirm.AgreeButton.onClick.Invoke();
                Assert.Equal("", ran);
                // Once the count ends, the label drops its suffix; a click then runs the agree
                // action and hides the object.
                Assert.True(TestHost.WaitUntil(() => Label(confirm.AgreeButton) == "Yes", 2000));
                confirm.AgreeButton.onClick.Invoke();
                Assert.Equal("agree", ran);
                Assert.False(go.activeSelf);

                // With a zero countdown the labels are plain and the buttons work at once.
                confirm.ShowDelayConfirm("d", "c", () => ran += "!", () => ran += "+disagree", 0, "OK", "Cancel");
                Assert.Equal(("OK", "Cancel"), (Label(confirm.AgreeButton), Label(confirm.DisagreeButton)));
                Thread.Sleep(100);
                confirm.DisagreeButton.onClick.Invoke();
                Assert.Equal("agree+disagree", ran);
                Assert.False(go.activeSelf);

                // Disagreed mid-countdown, then shown with no countdown: Agree works at once.
                confirm.ShowDelayConfirm("d", "c", () => ran += "!", () => ran += "+disagree", 5, "Yes", "No");
                Thread.Sleep(100);
                confirm.DisagreeButton.onClick.Invoke();
                confirm.ShowDelayConfirm("d", "c", () => ran += "+agree", () => ran += "!", 0, "OK", "Cancel");
                confirm.AgreeButton.onClick.Invoke();
                // The ! callbacks sit on buttons that must not fire, and none of them appear in
                // ran.
                Assert.Equal("agree+disagree+disagree+agree", ran);
                Assert.False(go.activeSelf);
            }
            finally
            {
                Object.Destroy(go);
            }
        }
    }
}
