using Mitero.Settings;
using ShareFile.Api.Client.Models;
using System;

using Newtonsoft.Json;

namespace Mitero.Settings.Converters
{
    /// <summary>
    /// Custom <see cref="Newtonsoft.Json.JsonConverter"/> to convert to/from ShareAccessLevelsInfo.<br/>
    /// If this is converting FROM json to c#, it will convert to a SafeEnum of type ShareAccessLevelsInfo.<br/>
    /// Else, it will convert to a c# ShareAccessLevelsInfo.
    /// </summary>
    public class ShareAccessLevelsConverter : JsonConverter<SafeEnum<ShareAccessLevels>>
    {
        /// <summary>
        /// Separate serializer that doesn't carry this converter, so writing uses default
        /// serialization.
        /// </summary>
        private readonly JsonSerializer defaultJsonSerializer = JsonSerializerFactory.GetInstance();

        #region JsonConverter<SafeEnum<ShareAccessLevelsInfo>> overrides

        public override SafeEnum<ShareAccessLevels> ReadJson(JsonReader reader, Type objectType, SafeEnum<ShareAccessLevels> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Unknown or non-string values fall back to default(ShareAccessLevels) instead of
            // throwing.
            if (reader.Value is string stringValue && Enum.TryParse(stringValue, out ShareAccessLevels parsedEnumValue))
            {
                return parsedEnumValue;
            }
            else return SafeEnum<ShareAccessLevels>.Create(default(ShareAccessLevels));
        }

        public override void WriteJson(JsonWriter writer, SafeEnum<ShareAccessLevels> value, JsonSerializer serializer)
        {
            defaultJsonSerializer.Serialize(writer, value);
        }

        #endregion
    }
}
