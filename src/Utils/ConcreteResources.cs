/*
 * Loads a Resources asset by path, yielding null when it isn't a T.
 */
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils
{
    public class ConcreteResources : IResources
    {
        public T Load<T>(string resPath) where T : class
        {
            return Resources.Load(resPath) as T;
        }
    }
}
