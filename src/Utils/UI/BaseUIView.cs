/*
 * Base for views shown and hidden by toggling their GameObject. InitView runs once during Awake,
 * ShowView or HideView, unless an override fails to set hasInitView or call base, in which case it
 * runs again. Active records the last Show or Hide.
 */
namespace BraroNia.Services.Accounts.Utils.UI {
    public class BaseUIView : UnityEngine.MonoBehaviour, IView {
        protected bool hasInitView = false;

        public virtual bool Active { get; set; }

        public virtual void Awake() {
            if (!hasInitView) {
                InitView();
            }
        }

        public virtual void InitView() {
            hasInitView = true;
        }

        public virtual void ShowView(params object[] objects) {
            Active = true;
            if (!hasInitView) {
                InitView();
            }

            gameObject.SetActive(true);
        }

        public virtual void HideView(params object[] objects) {
            Active = false;
            if (!hasInitView) {
                InitView();
            }

            gameObject.SetActive(false);
        }

        /// <summary>
        /// A Back event hides the view; every event is reported as handled by returning true.
        /// </summary>
        public virtual bool OnEvent(NavigationEvent navigationEvent) {
            if (navigationEvent == NavigationEvent.Back) {
                HideView();
            }

            return true;
        }
    }
}
