/*
 * Defines a message that DataContract serialization writes with short member names, leaving out
 * every member still at its default value.
 */
namespace Draroro.Sage200.Assistant
{
    [System.Runtime.Serialization.DataContract]
    internal sealed class HostMessage
    {
        /// <summary>
        /// With EmitDefaultValue false, a null Type is left out of the serialized output, and the
        /// same holds for each member below.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "t", EmitDefaultValue = false)]
        public string Type { get; set; }

        /// <summary>
        /// A ViewId of 0 is omitted, so a reader that finds no "v" member gets 0 back.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "v", EmitDefaultValue = false)]
        public int ViewId { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "h", EmitDefaultValue = false)]
        public long Handle { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "url", EmitDefaultValue = false)]
        public string Url { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "origin", EmitDefaultValue = false)]
        public string Origin { get; set; }

        /// <summary>
        /// False is the default, so SignsIn is written only when true.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "signsIn", EmitDefaultValue = false)]
        public bool SignsIn { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "json", EmitDefaultValue = false)]
        public string Json { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "id", EmitDefaultValue = false)]
        public int Id { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "code", EmitDefaultValue = false)]
        public string Code { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "path", EmitDefaultValue = false)]
        public string Path { get; set; }

        /// <summary>
        /// Sets only Type and ViewId, so the other members keep their defaults and are omitted; for
        /// example, Create("x", 3) serializes to just "t" and "v".
        /// </summary>
        public static Draroro.Sage200.Assistant.HostMessage Create(string type, int viewId)
        {
            return new Draroro.Sage200.Assistant.HostMessage { Type = type, ViewId = viewId };
        }
    }
}
