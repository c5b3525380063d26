/*
 * Read-only Newtonsoft converters that build PointInt values from JSON objects. One reads an
 * object with dx, dy, ux and uy into a two-point array. The other reads x and y into a single
 * point. A missing key reads as 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jalsavo.RilNetCalculations.Entities;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Converters
{
    internal class ConstructPointArrayFromDictionaryConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            // Element 0 is (dx, dy) and element 1 is (ux, uy). For example, {"dx":3,"dy":4} gives
            // [(3,4),(0,0)].
            return new List<PointInt>
            {
                new((int)(jsonObject.GetValue("dx") ?? 0), (int)(jsonObject.GetValue("dy") ?? 0)),
                new((int)(jsonObject.GetValue("ux") ?? 0), (int)(jsonObject.GetValue("uy") ?? 0))
            }.ToArray();
        }

        /// <summary>
        /// With CanWrite false, the serializer writes these types its own way and does not call
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This matches only the exact type, so derived or other collection types are not handled
        /// here.
        /// </summary>
        public override bool CanConvert(Type objectType)
            => objectType == typeof(PointInt[]);
    }

    internal class ConstructPointFromDictionaryConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            // For example, {"y":7} gives (0,7).
            return new PointInt((int)(jsonObject.GetValue("x") ?? 0), (int)(jsonObject.GetValue("y") ?? 0));
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override bool CanConvert(Type objectType)
            => objectType == typeof(PointInt);
    }
}
