/*
 * Destroys its GameObject d_time seconds after Start through a named Invoke. OnTaken schedules
 * only when d_time is non-negative and nothing is pending. CancelDestroy allows rescheduling.
 */
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils.UI {
    public class RGAutoDestory : MonoBehaviour
    {
        public float d_time=1;

        void Start ()
        {
            this.OnTaken ();
        }


        void DoDestory ()
        {
            GameObject.Destroy (this.gameObject);
        }
 
        public void OnTaken()
        {
            if (this.d_time>=0 && !base.IsInvoking ("DoDestory"))
            {
                this.Invoke ("DoDestory", this.d_time);
            }
        }
 
        public void CancelDestroy()
        {
            base.CancelInvoke ("DoDestory");
        }
    }
}
