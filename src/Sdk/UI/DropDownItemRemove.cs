/*
 * Makes a button inside a Dropdown list item remove that item's option. The dropdown is then
 * closed and reopened 0.2 seconds later, so the list is rebuilt without it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Accounts.MEC;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    [SuppressMessage("ReSharper", "ExpressionIsAlwaysNull")]
    public class DropDownItemRemove : BaseUIView
    {
        public Button Button;
        /// <summary>
        /// Static, so the last SetDropDown call from any instance decides which dropdown every
        /// instance edits.
        /// </summary>
        private static Dropdown _dropdown;

        public override void InitView()
        {
            Button = transform.GetComponent<Button>();
            Button.gameObject.SetActive(false);
            Button.onClick.AddListener(RemoveDropDownItem);
            base.InitView();
        }

        public DropDownItemRemove SetDropDown(Dropdown dropdown)
        {
            _dropdown = dropdown;
            return this;
        }

        private void RemoveDropDownItem()
        {
            Debug.LogError($"before remove:{string.Join(",",_dropdown.options.Select(a=>a.text))}");
            // The option index is the parent item's sibling index minus one. For example, a parent
            // at sibling index 3 removes option 2.
            _dropdown.options.RemoveAt(transform.parent.GetSiblingIndex() - 1);
            Debug.LogError($"{string.Join(",", _dropdown.options.Select(a => a.text))}");
            _dropdown.Hide();
            Timing.CallDelayed(0.2f, () =>
            {
                _dropdown.Show();
            });
        }
    }
}
