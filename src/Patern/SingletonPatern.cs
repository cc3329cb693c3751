/*
 * Gives each type T one lazily created shared instance through the Singleton property, and the
 * lock makes concurrent first reads create it only once. Static fields belong to each closed
 * generic type, so each T has its own instance and lock.
 */
using System;

namespace FileCopier.Patern
{
    public class SingletonPatern<T> where T : new()
    {
        private static T singleton = default(T);
        private static object singletonLocker = new Object();

        public static T Singleton
        {
            get
            {
                T res = default(T);
                lock (singletonLocker)
                {
                    // For a reference type, default(T) is null, so the else branch runs new T() on
                    // the first read.
                    if (null == singleton)
                    {
                        if (default(T) != null)
                            singleton = default(T);
                        else
                            singleton = new T();
                    }
                    res = singleton;
                }
                return res;
            }
        }
    }
}
