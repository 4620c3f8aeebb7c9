/*
 * Reports a press held longer than longTouchTime by calling onLongTouch(true), then
 * onLongTouch(false) when the pointer lifts. Each pointer-down restarts the timing coroutine, and
 * a release before the threshold stops it, so nothing fires.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BraroNia.Services.Accounts.Utils.UI {
    public class LongTouch : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
        
        public Action<bool> onLongTouch;
        /// <summary>
        /// Seconds a press must be held to count as a long touch; a shorter tap fires nothing.
        /// </summary>
        private float longTouchTime = 0.5f;

        private bool longTouched;
        private Coroutine touching;
        public void OnPointerDown(PointerEventData eventData) {
            if (touching != null) {
                StopCoroutine(touching);
            }
            touching = StartCoroutine(Touching());
        }

        IEnumerator Touching() {
            var time = 0f;
            longTouched = false;
            while (!longTouched) {
                yield return null;
                time += Time.unscaledDeltaTime;
                // unscaledDeltaTime keeps timing when the time scale is 0. With no listener, the
                // loop keeps polling until release.
                if (time>longTouchTime && onLongTouch!=null) {
                    onLongTouch(true);
                    longTouched = true;
                }
            }

            touching = null;
        }
        
        public void OnPointerUp(PointerEventData eventData) {
            // longTouched stays true after a long press until the next press resets it in
            // Touching.
            if (longTouched) {
                onLongTouch(false);                
            }
            if (touching!=null) {
                StopCoroutine(touching);
                touching = null;
            }
        }
    }
}
