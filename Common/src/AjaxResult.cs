/*
 * Wraps an acknowledgement flag, a payload and per-source error messages, and turns them into JSON
 * through Common.Data.ToJSON. ToString picks a strategy from Mode: Object serializes the whole
 * instance, Html serializes it with the payload replaced by its string form, and DataList flattens
 * the payload into one dictionary of path-like keys. A primitive, string or enum payload always
 * forces Html, and a null payload becomes an empty string, so calling ToString can change both
 * data and Mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// 通过AJAXPro调用异步调用方法时的返回结构
    /// </summary>
    public class AjaxResult
    {
        public bool ack { get; set; }
        public object data { get; set; }
        public Dictionary<string, string> errors { get; set; }
        public enum ReturnType { Object, DataList, Html };
        public ReturnType Mode { get; set; }

        /// <summary>
        /// default return type is object
        /// </summary>
        public AjaxResult()
            : this(ReturnType.Object)
        { }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="resultType"> Type of result data</param>
        public AjaxResult(ReturnType resultType)
        {
            // Starts unacknowledged with an empty error dictionary, so AddError can be called at
            // once without a null check.
            ack = false;
            Mode = resultType;
            errors = new Dictionary<string, string>();
        }

        /// <summary>
        /// 添加可能的错误信息，source和error出现的先后没有关系，根据编码需要自行确定
        /// </summary>
        /// <param name="source"></param>
        /// <param name="error"></param>
        public void AddError(string source, string error)
        {
            // A repeated source keeps one entry and gathers the messages with CRLF between them:
            // AddError("name", "a") then AddError("name", "b") leaves "a\r\nb".
            if (!errors.ContainsKey(source))
                errors.Add(source, error);
            else
                errors[source] += "\r\n" + error;
        }

        public override string ToString()
        {
            if (data == null)
                data = "";

            // This overrides any Mode the caller set: data = 5 with Mode DataList is still written
            // as Html.
            if (data.GetType().IsValueType || data is string || data is Enum)
                Mode = ReturnType.Html;

            if (Mode == ReturnType.Object)
            {
                return Common.Data.ToJSON(this);
            }
            else if (Mode == ReturnType.Html)
            {
                return HtmlJSON();
            }
            else
            {
                // Reached only for DataList, the one remaining enum value.
                return FormJSON();
            }
        }

        private string HtmlJSON()
        {
            if (data == null)
                data = "";

            if (data is string)
            {
                return Common.Data.ToJSON(this);
            }
            else
            {
                // The payload is swapped for its string form only for serialization and then put
                // back, so the caller still holds the original object.
                object tmp = data;
                data = tmp.ToString();
                string json = Common.Data.ToJSON(this);
                data = tmp;
                return json;
            }
        }

        private string FormJSON()
        {
            var dict = new Dictionary<string, object>();
            GetData(dict, data, "");
            // The flattened output carries only ack, data and errors; Mode is not written.
            var r = new { ack = this.ack, data = dict, errors = this.errors };
            return Common.Data.ToJSON(r);
        }

        /// <summary>
        /// Walks the payload recursively and stores each leaf value under its path. For data = new
        /// { Items = new[] { new { Id = 3 } } } the prefix grows "" to ".Items" to ".Items[0]" to
        /// ".Items[0].Id", giving one entry ".Items[0].Id" = 3. Null values add no key.
        /// </summary>
        private void GetData(Dictionary<string, object> dict, object data, string name_prefix)
        {
            if (data == null)
                return;

            // Lists are checked before dictionaries and before the leaf test; strings are not
            // IList, so they fall through to the leaf branch.
            if (data is IList)
            {
                IList list = data as IList;
                for (int i = 0; i < list.Count; i++)
                {
                    GetData(dict, list[i], string.Format("{0}[{1}]", name_prefix, i));
                }
            }
            else if (data is IDictionary)
            {
                IDictionary dictionary = data as IDictionary;
                foreach (var key in dictionary.Keys)
                {
                    // Dictionary keys are written inside brackets using their string form, e.g.
                    // key "x" under ".Map" gives ".Map[x]".
                    GetData(dict, dictionary[key], string.Format("{0}[{1}]", name_prefix, key));
                }
            }
            else
            {
                Type type = data.GetType();
                if (type.IsValueType || data is string || data is Enum)
                {
                    dict.Add(name_prefix, data);
                }
                else
                {
                    PropertyInfo[] properties = type.GetProperties();
                    foreach (var p in properties)
                    {
                        // Write-only and static properties are skipped, so only readable instance
                        // values are flattened.
                        if (p.GetGetMethod() == null || p.GetGetMethod().IsStatic)
                            continue;

                        GetData(dict, p.GetValue(data, null), string.Format("{0}.{1}", name_prefix, p.Name));
                    }
                }
            }
        }
    }
}
