/*
 * Mapping is an attribute put on source-class properties, naming a target type and a target
 * property. ConvertTo<T> builds a T and copies each mapped source value into its target property,
 * converting it with Data.To to that property's type. The property-to-property map for each source
 * and target pair is found by reflection once, then cached in MappingDictionary.Instance. A pair
 * with no mapped properties is not cached, so it is rescanned on each call and yields null.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public class Mapping : Attribute
    {
        private Type _MappingTo;
        /// <summary>
        /// The type of target object 
        /// </summary>
        public Type MappingTo
        {
            get { return _MappingTo; }
            set { _MappingTo = value; }
        }

        private string _TargetProperty;
        /// <summary>
        /// The target property of target object
        /// </summary>
        public string TargetProperty
        {
            get { return _TargetProperty; }
            set { _TargetProperty = value; }
        }

        public Mapping(Type MappingTo, string TargetProperty)
        {
            _MappingTo = MappingTo;
            _TargetProperty = TargetProperty;
        }

        public static T ConvertTo<T>(object obj) where T : class
        {
            Type SourceType = obj.GetType();
            Type tpTarget = typeof(T);
            // A null result means this type pair has not been scanned yet.
            Dictionary<string, string> dictMapping = MappingDictionary.Instance[SourceType, tpTarget];
            if (dictMapping == null)
                dictMapping = GetMapping(SourceType, tpTarget);
            if (dictMapping == null || dictMapping.Count <= 0)
                return null;
            // The instance comes from T's own assembly by full name, so T needs a public
            // parameterless constructor.
            T tpObj = tpTarget.Assembly.CreateInstance(tpTarget.FullName) as T;
            string[] sourcePropertyList = new string[dictMapping.Count];
            dictMapping.Keys.CopyTo(sourcePropertyList, 0);
            foreach (string pr in sourcePropertyList)
            {
                // TargetProperty must name a public property of T; otherwise GetProperty returns
                // null and SetValue throws.
                System.Reflection.PropertyInfo info = tpTarget.GetProperty(dictMapping[pr]);
                object value = SourceType.GetProperty(pr).GetValue(obj, null);
                info.SetValue(tpObj, Data.To(value, info.PropertyType), null);
            }
            return tpObj;
        }

        private static Dictionary<string, string> GetMapping(Type SourceType, Type TargetType)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            object[] customs;
            Mapping map;
            foreach (System.Reflection.PropertyInfo pr in SourceType.GetProperties())
            {
                customs = pr.GetCustomAttributes(typeof(Mapping), true);
                if (customs != null && customs.Length > 0)
                {
                    foreach (object attr in customs)
                    {
                        map = attr as Mapping;
                        // Only attributes aimed at the requested target type count, so one source
                        // class can map to several targets.
                        if (map.MappingTo.Equals(TargetType))
                        {
                            dict.Add(pr.Name, map.TargetProperty);
                        }
                    }
                }
            }
            // For example, a source whose property A carries Mapping(typeof(Dto), "X") yields
            // {A→X}, and ConvertTo<Dto> then sets Dto.X from A.
            if (dict.Count > 0)
                MappingDictionary.Instance.Add(SourceType, TargetType, dict);
            else
                dict = null;
            return dict;
        }
    }
}
