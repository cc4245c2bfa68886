/*
 * Wraps Newtonsoft.Json with fixed settings for writing and reading. Writing uses one of two
 * cached settings objects that differ only in whether null members are emitted. Both use a
 * resolver that writes every public readable non-indexed property and public field under its CLR
 * name, ignoring member attributes, plus converters that write floating numbers in invariant
 * culture and dates as UTC text. Reading leaves date-like strings as strings, so
 * DateTimeReadConverter parses them through a fallback chain: Unix seconds, two regex-matched
 * epoch-millisecond forms, a list of exact formats, then a general invariant parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

internal static partial class JsonWrapper
{
    /// <summary>
    /// With ignoreNulls true, null-valued members are left out of the output. Otherwise they are
    /// written as null.
    /// </summary>
    public static string? Serialize(object? value, bool ignoreNulls)
      => JsonConvert.SerializeObject(value, Formatting.None, ignoreNulls ? IgnoreNullsSettings : IncludeNullsSettings);

    public static T Deserialize<T>(string? json)
    {
        // Null, empty or whitespace input throws here instead of returning default(T). Malformed
        // JSON throws the same message, with the reader exception as the inner exception.
        if (string.IsNullOrWhiteSpace(json))
            throw new System.Runtime.Serialization.SerializationException(ma.egt(25990));

        try
        {
            // A JSON literal null yields null for a reference-type T, despite the non-null
            // signature.
            return JsonConvert.DeserializeObject<T>(json, ReadSettings)!;
        }
        catch (JsonReaderException exception)
        {
            // Only JsonReaderException is wrapped. Other exceptions, such as
            // JsonSerializationException for a type mismatch, propagate unchanged.
            throw new System.Runtime.Serialization.SerializationException(ma.egt(25990), exception);
        }
    }

    /// <summary>
    /// FFFFFFF drops trailing zero digits, and drops the dot too when the fraction is zero, so .250
    /// seconds writes as 05.25Z and whole seconds as 05Z. The literal Z is correct only because the
    /// writer converts to UTC first.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'";

    /// <summary>
    /// ReferenceLoopHandling.Error makes a cyclic object graph throw instead of being silently cut
    /// off.
    /// </summary>
    private static JsonSerializerSettings CreateSettings(bool ignoreNulls) => new JsonSerializerSettings
    {
        ContractResolver = new PublicMemberContractResolver(),
        NullValueHandling = ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include,
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        ReferenceLoopHandling = ReferenceLoopHandling.Error,
        Converters = { new DateTimeWriteConverter(), new NumberConverter() },
    };

    /// <summary>
    /// Built once at type initialization and shared by every Serialize call.
    /// </summary>
    private static readonly JsonSerializerSettings IncludeNullsSettings = CreateSettings(false);
    private static readonly JsonSerializerSettings IgnoreNullsSettings = CreateSettings(true);

    /// <summary>
    /// Reading uses Newtonsoft's default contract resolution. DateParseHandling.None keeps
    /// date-like strings as String tokens, so the converter decides their format. JSON properties
    /// with no matching member are skipped.
    /// </summary>
    private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings
    {
        DateParseHandling = DateParseHandling.None,
        MissingMemberHandling = MissingMemberHandling.Ignore,
        Converters = { new DateTimeReadConverter() },
    };

    /// <summary>
    /// Replaces attribute-driven member selection: each public readable member is written, whatever
    /// its attributes say.
    /// </summary>
    private sealed class PublicMemberContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            foreach (var property in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Write-only properties, non-public getters and indexers are excluded.
                if (property.CanRead && property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
                    members.Add(property);
            }
            // Every public instance field is added, readonly ones included.
            foreach (var field in objectType.GetFields(BindingFlags.Public | BindingFlags.Instance))
                members.Add(field);
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            // Clearing the per-member overrides drops JsonProperty names, JsonIgnore, member
            // converters and member null or default handling. The settings-level values and
            // converters then apply.
            var property = base.CreateProperty(member, memberSerialization);
            property.PropertyName = member.Name;
            property.Ignored = false;
            property.Readable = true;
            property.Converter = null;
            property.NullValueHandling = null;
            property.DefaultValueHandling = null;
            property.ShouldSerialize = null;
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            // OptOut combined with a null converter means type-level converter attributes and
            // opt-in serialization are not honoured.
            var contract = base.CreateObjectContract(objectType);
            contract.Converter = null;
            contract.MemberSerialization = MemberSerialization.OptOut;
            return contract;
        }
    }

    /// <summary>
    /// Writes numbers as raw tokens in invariant culture, so 1.5m writes 1.5 even where the current
    /// culture uses a comma.
    /// </summary>
    private sealed class NumberConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
            => objectType == typeof(decimal)
            || objectType == typeof(decimal?)
            || objectType == typeof(double)
            || objectType == typeof(double?)
            || objectType == typeof(float)
            || objectType == typeof(float?);

        /// <summary>
        /// Reads never use this converter; it is registered only in the write settings.
        /// </summary>
        public override bool CanRead => false;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // Nullable values arrive boxed as the underlying type or as null, so the checks below
            // cover both forms.
            if (value is null) { writer.WriteNull(); return; }
            if (value is decimal d) writer.WriteRawValue(d.ToString(CultureInfo.InvariantCulture));
            else if (value is float f) writer.WriteRawValue(f.ToString(CultureInfo.InvariantCulture));
            else writer.WriteRawValue(((double)value).ToString(ma.egt(26024), CultureInfo.InvariantCulture));
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
            => throw new NotSupportedException();
    }

    private sealed class DateTimeReadConverter : JsonConverter
    {
        /// <summary>
        /// Applies only to reads of DateTime and DateTime? members.
        /// </summary>
        public override bool CanConvert(Type objectType)
            => objectType == typeof(DateTime) || objectType == typeof(DateTime?);

        public override bool CanWrite => false;

        /// <summary>
        /// TryParseExact tries these formats, and a string matching any one of them succeeds.
        /// </summary>
        private static readonly string[] DateFormats = new[]
        {
            ma.egt(26383),
            ma.egt(26392),
            ma.egt(26406),
            ma.egt(26325),
            ma.egt(26352),
            ma.egt(26251),
            ma.egt(26283),
            ma.egt(26177),
            ma.egt(26220),
        };

        private static readonly Regex DatePattern = new Regex(ma.egt(26122));
        private static readonly Regex JsonDatePattern = new Regex(ma.egt(25036));

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // A JSON null gives null for DateTime? and default(DateTime) for DateTime.
            if (reader.TokenType == JsonToken.Null)
            {
                if (objectType == typeof(DateTime?)) return null;
                return default(DateTime);
            }

            // Kept for readers that already produce Date tokens. JSON text read with ReadSettings
            // produces strings instead.
            if (reader.TokenType == JsonToken.Date)
                return (DateTime)reader.Value!;

            // A numeric token becomes invariant digits, so 86400 reaches ParseDate as text and
            // parses as Unix seconds.
            var text = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            // A blank string is treated like JSON null rather than as a parse failure.
            if (string.IsNullOrWhiteSpace(text))
            {
                if (objectType == typeof(DateTime?)) return null;
                return default(DateTime);
            }

            // Two substrings and any surrounding quotes are removed before parsing.
            return ParseDate(text.Replace(ma.egt(25971), "").Replace(ma.egt(25891), "").Trim('"'));
        }

        /// <summary>
        /// The checks run in a fixed order, and the first that applies decides the result. Input
        /// that nothing parses returns default(DateTime) instead of throwing.
        /// </summary>
        public static DateTime ParseDate(string text)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Any text that parses as a long is read as seconds, so "86400" becomes 1970-01-02
            // 00:00:00 UTC.
            if (long.TryParse(text, out long seconds))
                return epoch.AddSeconds(seconds);

            if (text.Contains(ma.egt(25912)))
            {
                var match = JsonDatePattern.Match(text);
                // When the marker is present but the pattern fails, MinValue is returned, and the
                // later formats are not tried.
                if (!match.Success) return DateTime.MinValue;

                // Group 1 holds milliseconds since the Unix epoch.
                var result = epoch.AddMilliseconds(Convert.ToInt64(match.Groups[1].Value));
                if (!string.IsNullOrEmpty(match.Groups[3].Value))
                {
                    // Only the time of day of group 3 is used as the offset. Group 2 decides
                    // whether it is added or subtracted.
                    var offset = DateTime.ParseExact(match.Groups[3].Value, ma.egt(25709), CultureInfo.InvariantCulture);
                    result = match.Groups[2].Value == ma.egt(25712) ? result.Add(offset.TimeOfDay) : result.Subtract(offset.TimeOfDay);
                }
                return result;
            }

            if (text.Contains(ma.egt(25718)))
            {
                // The text has one substring removed, and group 1 is then read as epoch
                // milliseconds.
                var match = DatePattern.Match(text.Replace(ma.egt(26545), ""));
                if (!match.Success) return DateTime.MinValue;
                return epoch.AddMilliseconds(Convert.ToInt64(match.Groups[1].Value));
            }

            // Strings without a zone are taken as UTC, and the result has Kind Utc.
            if (DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsed))
                return parsed;

            // DateTimeStyles.None leaves Kind to the input: text without a zone gives Unspecified,
            // and text with an offset is converted to local time.
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                return parsed;

            return default(DateTime);
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
            => throw new NotSupportedException();
    }

    private sealed partial class DateTimeWriteConverter : JsonConverter
    {
        /// <summary>
        /// DateTimeOffset values are handled too, so offsets are normalised to UTC on write.
        /// </summary>
        public override bool CanConvert(Type objectType)
            => objectType == typeof(DateTime)
            || objectType == typeof(DateTime?)
            || objectType == typeof(DateTimeOffset)
            || objectType == typeof(DateTimeOffset?);

        public override bool CanRead => false;

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
            => throw new NotSupportedException();

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value is null) { writer.WriteNull(); return; }
            // DateTimeOffset uses its UTC instant. DateTime goes through ToUniversalTime, so a
            // Local or Unspecified value is shifted from local time and a Utc value is unchanged.
            DateTime date = value is DateTimeOffset offset ? offset.UtcDateTime : ((DateTime)value).ToUniversalTime();
            // WriteValue with a string makes the date a quoted JSON string.
            writer.WriteValue(date.ToString(DateFormat, CultureInfo.InvariantCulture));
        }
    }
}
