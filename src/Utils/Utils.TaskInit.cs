/*
 * Asynchronous initialization contract that returns a Task the caller can await.
 */
using System.Threading.Tasks;

namespace BraroNia.Services.Accounts.Utils
{
    public interface TaskInit
    {
        bool IsInit { get; set; }

        Task Init(params object[] data);
    }
}
