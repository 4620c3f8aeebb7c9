/*
 * Shows a temporary message. ShowTmpMsg loads the prefab once into a static cache, instantiates it
 * as the top child of the canvas and calls ShowMsg. The coroutine slides from the prefab's y
 * offset to 0 over 0.25 s, waits the given seconds, slides up to y = 60 over 0.25 s, then destroys
 * the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI {
    public class UITempMsg : MonoBehaviour {
        const string prefabPath = "AccountSdkPrefabs/temp_message";
        public Text text;
        private static GameObject prefab;

        public static void ShowTmpMsg(Transform canvas, string msg, float seconds) {
            if (prefab==null) {
                prefab = Singleton<ResourcesHelper>.Instance.Load<GameObject>(prefabPath);
            }

            var go = Instantiate(prefab, canvas);
            go.transform.SetAsLastSibling();
            go.GetComponent<UITempMsg>().ShowMsg(msg, seconds);
        }

        public void ShowMsg(string msg, float seconds) {
            text.text = msg;
            StartCoroutine(ShowUI(seconds));
        }

        IEnumerator ShowUI(float seconds) {
            var time = 0.25f;
            var rectTrans = GetComponent<RectTransform>();
            var height = rectTrans.anchoredPosition.y;
            var frame = new WaitForEndOfFrame();
            while (time >= 0) {
                time -= Time.deltaTime;
                // Linear slide: starting at y 60, after 0.1 s time is 0.15 and y is 36.
                rectTrans.anchoredPosition = new Vector2(0, height * (time / 0.25f));
                yield return frame;
            }

            rectTrans.anchoredPosition = Vector2.zero;
            yield return new WaitForSeconds(seconds);
            // y was just set to 0, so height is 60 and the slide goes up by 60 units.
            height = 60 - rectTrans.anchoredPosition.y;
            time = 0.25f;
            while (time >= 0) {
                time -= Time.deltaTime;
                rectTrans.anchoredPosition = new Vector2(0, height * (1 - (time / 0.25f)));
                yield return frame;
            }

            rectTrans.anchoredPosition = new Vector2(0, 60);
            Destroy(gameObject);
        }
    }
}
