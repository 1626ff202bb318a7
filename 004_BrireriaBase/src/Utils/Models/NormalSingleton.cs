/*
 * Creates one shared instance of T lazily on the first read of Instance, guarded by double-checked
 * locking.
 */
using System;

namespace Brireria.Base.Utils.Models
{
    public class NormalSingleton<T> where T : class
    {
        /// <summary>
        /// Statics belong to each closed generic type, so every T has its own lock and instance.
        /// </summary>
        private static readonly object _initLock = new object();

        private static T _instance;

        public static T Instance
        {
            get
            {
                // The unlocked check skips the lock once the instance exists. CreateInstance
                // checks again inside the lock, so two threads arriving together build only one
                // instance.
                if (_instance == null)
                {
                    CreateInstance();
                }

                return _instance;
            }
        }

        private static void CreateInstance()
        {
            lock (_initLock)
            {
                if (_instance == null)
                {
                    Type type = typeof(T);

                    // GetConstructors lists only public instance constructors. With none, the else
                    // branch passes nonPublic as true so a private parameterless constructor is
                    // used. On either path, the lack of a parameterless constructor makes
                    // Activator throw.
                    if (type.GetConstructors().Length > 0) //有公开的 public构造方法
                    {
                        _instance = Activator.CreateInstance(type, false) as T;
                    }
                    else
                    {
                        _instance = Activator.CreateInstance(type, true) as T; //private的构造方法
                    }
                }
            }
        }
    }
}
