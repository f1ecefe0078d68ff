/*
 * Process-wide cache of property-name mappings from one type to another, keyed by the ordered pair
 * of types, so a mapping from A to B is separate from B to A. The single instance is created
 * lazily under a lock. The indexer and Add both lock the dictionary itself, so threads never see a
 * half-added entry.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Web;

namespace Common
{
    /// <summary>
    /// 专门用于类型之间的转换匹配结果发射的缓存。防止每次转换都必须重新计算映射关系
    /// 缓存的映射关系主要包括,类型间的相同命名的成员的映射关系
    /// 并且类型转换均为单向的，如需返回的话，需要重新计算映射关系
    /// </summary>
    internal class MappingDictionary
    {
        //字典的第一维度放类型：方便得到特定类型的关系，第二维度放PropertyInfo名称
        private Dictionary<string, Dictionary<string, string>> _Mappings = new Dictionary<string, Dictionary<string, string>>();
        private MappingDictionary()
        { }

        private static object _InstanceLocker = new object();

        private static MappingDictionary _Instance;

        public static MappingDictionary Instance
        {
            get
            {
                //双重锁定
                if (_Instance == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each creating an instance.
                    lock (_InstanceLocker)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new MappingDictionary();
                        }
                    }
                }
                return _Instance;
            }
        }

        internal Dictionary<string, string> this[Type SourceType, Type TargetType]
        {
            get
            {
                // The key is the two full names joined, source first; a pair never added returns
                // null instead of throwing.
                string key = SourceType.FullName + TargetType.FullName;
                lock (_Mappings)
                {
                    if (_Mappings.ContainsKey(key))
                        return _Mappings[key];
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// 添加SourceType和TargetType之间成员的映射关系
        /// </summary>
        /// <param name="SourceType"></param>
        /// <param name="TargetType"></param>
        /// <param name="PropertyMapping"></param>
        internal void Add(Type SourceType, Type TargetType, Dictionary<string, string> PropertyMapping)
        {
            //判断关系是否已经存在
            string key = SourceType.FullName + TargetType.FullName;
            lock (_Mappings)
            {
                // Adding a pair that already exists replaces its mapping.
                if (_Mappings.ContainsKey(key))
                    _Mappings[key] = PropertyMapping;
                else
                    _Mappings.Add(key, PropertyMapping);
            }
        }
    }
}
