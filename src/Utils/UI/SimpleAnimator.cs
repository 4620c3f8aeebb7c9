/*
 * Cycles an Image through sprites every interval seconds, looping while isRepeat holds. Disabling
 * only the component leaves the coroutine running; it finishes its current pass and stops because
 * isActive is false.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI {
    public class SimpleAnimator : MonoBehaviour {
        public Sprite[] sprites;
        public Image image;
        public bool isRepeat = true;
        public float interval = 0.1f;

        private bool isActive;

        private void OnEnable() {
            isActive = true;
            if (sprites!=null&&sprites.Length>0) {
                // Started by name so the call matches nameof(PlayFrames); each enable starts another
                // instance.
                StartCoroutine(nameof(PlayFrames));
            }
        }

        private void OnDisable() {
            isActive = false;
        }

        IEnumerator PlayFrames() {
            // interval is read once per coroutine start, so a changed interval takes effect on the
            // next enable.
            var waitForSecond = new WaitForSeconds(interval);
            do {
                for (var i = 0; i < sprites.Length; i++) {
                    image.sprite = sprites[i];
                    yield return waitForSecond;
                }
            } while (isRepeat && isActive);
        }
    }
}
