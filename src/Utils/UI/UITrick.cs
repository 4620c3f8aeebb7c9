/*
 * Toggle button that switches between Unclick and Clicked on each click. Each switch swaps the
 * sprite, shows or hides an optional GameObject, and switches every listed InputField between
 * masked and plain text. Awake and OnDisable both force Unclick, so fields start masked and return
 * to masked whenever the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI {
    [RequireComponent(typeof(Button))]
    public class UITrick : MonoBehaviour {
        public Sprite UnClickSprite;
        public Sprite ClickSprite;
        public GameObject ShowOrHideGa;
        public InputField[] ClearOrCipherInputField;
        public Button button;
        public Image SpriteImage;

        private State _state;

        public State MyState
        {
            get { return _state; }
            set
            {
                // Visuals are applied before storing the value, even when the value equals the
                // current state, so any assignment reapplies them.
                HandleState(value);
                _state = value;
            }
        }

        private void Awake() {
            if (button == null) {
                button = GetComponent<Button>();
            }

            if (SpriteImage == null) {
                // Falls back to the Image on the button itself when none is assigned.
                SpriteImage = button.transform.GetComponent<Image>();
            }

            button.onClick.AddListener(HandleTrick);
            MyState = State.Unclick;
        }

        private void OnDisable() {
            MyState = State.Unclick;
        }

        private void HandleTrick() {
            if (MyState == State.Unclick)
                MyState = State.Clicked;
            else
                MyState = State.Unclick;
        }

        private void HandleState(State state) {
            switch (state)
            {
                case State.Unclick:
                    SpriteImage.sprite = UnClickSprite;
                    if (ShowOrHideGa)
                    {
                        ShowOrHideGa.gameObject.SetActive(false);
                    }
                    if (ClearOrCipherInputField is not null)
                    {
                        foreach (var item  in ClearOrCipherInputField)
                        {
                            item.SetInputFieldInvisible();
                        }
                    }
                    break;
                // Any value other than Unclick is shown as Clicked.
                default:
                    SpriteImage.sprite = ClickSprite;
                    if (ShowOrHideGa)
                    {
                        ShowOrHideGa.gameObject.SetActive(true);
                    }
                    if (ClearOrCipherInputField is not null)
                    {
                        foreach (var item  in ClearOrCipherInputField)
                        {
                            item.SetInputFieldVisible();
                        }
                    }
                    break;
            }
        }

        public enum State {
            Unclick,
            Clicked,
        }
    }
}
