/*
 * Process-wide registry of shared instances, one per type or one per type plus string key, created
 * on first request with Activator.CreateInstance and any constructor arguments given. Both
 * dictionaries are static and created lazily, and all lookups, adds and replacements take the
 * single _Locker. Constructor arguments matter only on the first request; later calls return the
 * stored instance whatever is passed. Set replaces the per-type instance, and Clear empties both
 * registries.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public class MonoState
    {
        private static object _Locker = new object();
        private static Dictionary<Type, object> _Objects;

        private static Dictionary<Type, object> Objects
        {
            get
            {
                if (_Objects == null)
                {
                    lock (_Locker)
                    {
                        // The second null check stops two threads that both passed the first check
                        // from each creating a dictionary.
                        if (_Objects == null)
                        {
                            _Objects = new Dictionary<Type, object>();
                        }
                    }
                }
                return _Objects;
            }
        }

        private static Dictionary<string, object> _KeyObjects;

        private static Dictionary<string, object> KeyObjects
        {
            get
            {
                if (_KeyObjects == null)
                {
                    lock (_Locker)
                    {
                        if (_KeyObjects == null)
                        {
                            _KeyObjects = new Dictionary<string, object>();
                        }
                    }
                }
                return _KeyObjects;
            }
        }

        /// <summary>
        /// A bool or string first argument binds to the AutoCreate or key overloads instead of
        /// becoming a constructor argument.
        /// </summary>
        public static T Get<T>(params object[] args) where T : class
        {
            return Get<T>(true, args);
        }

        public static T Get<T>(bool AutoCreate, params object[] args) where T : class
        {
            Type tp = typeof(T);
            // The check, the add and the read all run under the lock, so none overlaps a writer.
            lock (_Locker)
            {
                if (!Objects.ContainsKey(tp))
                {
                    if (AutoCreate)
                    {
                        // With no args this needs a public parameterless constructor. If
                        // construction throws, nothing is stored and the lock is released.
                        Objects.Add(tp, Activator.CreateInstance(tp, args));
                    }
                    else
                    {
                        // With AutoCreate false, a missing instance gives null instead of being
                        // created.
                        return null;
                    }
                }
                return Objects[tp] as T;
            }
        }

        public static T Get<T>(string key, params object[] args) where T : class
        {
            return Get<T>(key, true, args);
        }

        public static T Get<T>(string key, bool AutoCreate, params object[] args) where T : class
        {
            Type tp = typeof(T);
            // For T as Common.Log and key "a", the stored key is "Common.Loga", so one dictionary
            // holds keyed instances of every type.
            key = tp.FullName + key;
            lock (_Locker)
            {
                if (!KeyObjects.ContainsKey(key))
                {
                    if (AutoCreate)
                    {
                        KeyObjects.Add(key, Activator.CreateInstance(tp, args));
                    }
                    else
                    {
                        return null;
                    }
                }
                return KeyObjects[key] as T;
            }
        }

        /// <summary>
        /// Set is an instance method and takes the same lock as the static getters.
        /// </summary>
        public void Set<T>(T obj) where T : class
        {
            // The entry is stored under the type argument, so Set<Base>(derived) is found by
            // Get<Base>, not Get<Derived>; keyed instances are untouched.
            Type tp = typeof(T);
            lock (_Locker)
            {
                if (Objects.ContainsKey(tp))
                {
                    Objects[tp] = obj;
                }
                else
                {
                    Objects.Add(tp, obj);
                }
            }
        }

        /// <summary>
        /// Memory Clear
        /// </summary>
        public static void Clear()
        {
            // The outer null checks avoid going through the lazy properties, which would create a
            // dictionary only to clear it.
            if (_Objects != null)
            {
                lock (_Locker)
                {
                    if (_Objects != null)
                    {
                        _Objects.Clear();
                    }
                }
            }
            if (_KeyObjects != null)
            {
                lock (_Locker)
                {
                    _KeyObjects.Clear();
                }
            }
            // A full collection is forced after clearing; instances still referenced elsewhere
            // survive it.
            GC.Collect();
        }

    }
}
