// 置き換え: JsonUtil.JsonToDynamicData が返す動的 JSON ライブラリ（配布されていない）の代わり。
// JSON を解析し、メンバーの取得・設定、IsDefined、文字列へのキャスト、配列の foreach を行う。
namespace DynamicJson
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Web.Script.Serialization;

    public class JsonObject : DynamicObject, IEnumerable
    {
        private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly object value;

        private JsonObject(object value)
        {
            this.value = value;
        }

        public static JsonObject Parse(string json)
        {
            return new JsonObject(serializer.DeserializeObject(json));
        }

        public bool IsDefined(string name)
        {
            IDictionary<string, object> dic = this.value as IDictionary<string, object>;
            return dic != null && dic.ContainsKey(name);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            object member = null;
            IDictionary<string, object> dic = this.value as IDictionary<string, object>;
            if (dic != null)
            {
                dic.TryGetValue(binder.Name, out member);
            }
            result = Wrap(member);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            IDictionary<string, object> dic = this.value as IDictionary<string, object>;
            if (dic == null)
            {
                return false;
            }
            JsonObject obj = value as JsonObject;
            dic[binder.Name] = obj != null ? obj.value : value;
            return true;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            result = binder.Type == typeof(string) ? serializer.Serialize(this.value) : null;
            return result != null;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (object item in (IEnumerable)this.value)
            {
                yield return Wrap(item);
            }
        }

        public override string ToString()
        {
            return serializer.Serialize(this.value);
        }

        private static object Wrap(object member)
        {
            return (member is IDictionary<string, object> || member is object[]) ? new JsonObject(member) : member;
        }
    }
}
