/*
 * A Json.NET contract resolver that leaves the network member of Template out of the output, plus
 * a small pair type for drop-down entries.
 */
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using System.Reflection;
using System.Resources;

namespace Hydro.MapView
{
    public class ShouldSerializeContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {

            var property = base.CreateProperty(member, memberSerialization);

            if (property.DeclaringType == typeof(Template) && member.Name == "network") // 不序列化独立绘图界面
            {
                // Only this one member is excluded; every other property keeps the default
                // resolver's rules.
                property.ShouldSerialize = instance => { return false; };
            }

            return property;

        }
    }
    /// <summary>
    /// 下拉选择实例 
    /// </summary>
    public class TempForEnum
    {
        public string Item1;
        public object Item2;

        public TempForEnum(string key, object value)
        {
            this.Item1 = key;
            this.Item2 = value;
        }
    }
}
