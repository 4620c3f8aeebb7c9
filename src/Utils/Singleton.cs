/*
 * Gives each derived type T one lazily created, thread-safe instance, built by reflection so T may
 * keep a non-public parameterless constructor.
 */
using System;

namespace BraroNia.Services.Accounts.Utils
{
    public abstract class Singleton<T> where T:class
    {
        private static readonly Lazy<T> lazy =
            new Lazy<T>(() => { return Activator.CreateInstance(typeof(T), true) as T; });

        public static T Instance
        {
            get { return lazy.Value; }
        }

        protected Singleton()
        {
        }
    }
}
