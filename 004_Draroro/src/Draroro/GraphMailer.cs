using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace Draroro
{
    public class GraphMailer
    {
        // One shared client for the whole process.
        // Do not create a new HttpClient per send (socket exhaustion).
        private static readonly HttpClient _http = new HttpClient();

        public static void Send(MailerSettings Settings, Email Email)
        {
            // The sender mailbox becomes part of every request URL, so an empty value is rejected
            // before any network call is made.
            if (string.IsNullOrEmpty(Settings.MailSender))
                throw new ApplicationException("MailSender is required. Set it to the mailbox address this app sends from.");

            // EscapeDataString percent-encodes the whole address, including '@', so it stays one
            // path segment.
            string baseUrl = "https://graph.microsoft.com/v1.0/users/"
                + Uri.EscapeDataString(Settings.MailSender);

            // Collect file attachments; inline images are added by Body.
            var attachments = new List<GraphFileAttachment>();
            // Body() runs here and adds any inline images to attachments, so they come before the
            // file attachments added below.
            var message = new GraphMessage
            {
                Subject = Email.Subject,
                ToRecipients = Recipients(Email.Recipients),
                CCRecipients = Recipients(Email.CCRecipients),
                BCCRecipients = Recipients(Email.BCCRecipients),
                Body = Body(Email, attachments)
            };

            if (Email.Attachments != null)
            {
                foreach (string file in Email.Attachments)
                {
                    // Missing files are skipped silently, and the message is still sent without
                    // them.
                    if (System.IO.File.Exists(file))
                        attachments.Add(FileAttachment(file));
                }
            }

            // Total inline size
            long total = 0;
            // This sums base64 string lengths, not file bytes. Base64 grows data by 4/3, so the
            // 2,621,440-character threshold is about 1,966,080 bytes of file data.
            foreach (var a in attachments) total += a.ContentBytes.Length;

            // Attachments over the threshold must go through a draft + upload session.
            if (total > SmallAttachmentThreshold)
                SendWithLargeAttachment(Settings, baseUrl, message, attachments);
            else
                SendMessage(Settings, baseUrl, message, attachments);
        }

        // Graph limits small (inline) attachments to about 3 MB total per message.
        private const long SmallAttachmentThreshold = 2621440L;

        /// <summary>
        /// 3,276,800 is 10 × 327,680 bytes. Every chunk except the last is exactly this size.
        /// </summary>
        private const int UploadChunkSize = 3276800;

        private static List<GraphRecipient> Recipients(string[] Addresses)
        {
            // Null is returned for empty input too, so EmitDefaultValue=false drops ccRecipients
            // and bccRecipients from the JSON. toRecipients has no such flag, so a null list is
            // written as null.
            if (Addresses == null) return null;
            var list = new List<GraphRecipient>();
            foreach (string a in Addresses)
            {
                if (!string.IsNullOrEmpty(a)) list.Add(new GraphRecipient(a));
            }
            return list.Count == 0 ? null : list;
        }

        // Replace embedded image file names with cid: references and attach the
        // images as inline attachments; plain bodies get <br /> line breaks.
        private static GraphItemBody Body(Email Email, List<GraphFileAttachment> Attachments)
        {
            var body = new GraphItemBody { ContentType = "HTML" };

            if (Email.EmbeddedImages != null && Email.EmbeddedImages.Length > 0)
            {
                string html = Email.Body;
                foreach (string image in Email.EmbeddedImages)
                {
                    // Each image gets a fresh GUID as its Content-ID. The HTML links to it through
                    // "cid:<guid>".
                    string id = Guid.NewGuid().ToString();
                    // Every occurrence of the bare file name in the HTML is replaced, not just
                    // ones inside src attributes.
                    html = html.Replace(System.IO.Path.GetFileName(image), "cid:" + id);
                    GraphFileAttachment inline = FileAttachment(image);
                    inline.ContentType = ImageType(image);
                    inline.IsInline = true;
                    inline.ContentId = id;
                    Attachments.Add(inline);
                }
                body.Content = html;
            }
            else
            {
                // Plain bodies are still sent as HTML, so line breaks must become <br /> tags to
                // survive.
                body.Content = Email.Body.Replace("\n", "<br />").Replace(Environment.NewLine, "<br />");
            }

            return body;
        }

        private static GraphFileAttachment FileAttachment(string File)
        {
            return new GraphFileAttachment
            {
                Name = System.IO.Path.GetFileName(File),
                ContentType = "application/octet-stream",
                ContentBytes = Convert.ToBase64String(ReadFileBytes(File))
            };
        }

        private static byte[] ReadFileBytes(string File)
        {
            // FileShare also allows Write and Delete, so a file another process still holds open
            // for writing can be read.
            using (var ms = new System.IO.MemoryStream())
            using (var stream = new System.IO.FileStream(File, System.IO.FileMode.Open,
                System.IO.FileAccess.Read, System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete))
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static string ImageType(string File)
        {
            switch (System.IO.Path.GetExtension(File).ToLower())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".bmp":
                    return "image/bmp";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                default:
                    return "application/octet-stream";
            }
        }

        // Send a message with small attachments inline on the message.
        private static void SendMessage(MailerSettings Settings, string BaseUrl, GraphMessage Message, List<GraphFileAttachment> Attachments)
        {
            if (Attachments.Count > 0)
                Message.Attachments = Attachments;

            var request = new GraphSendMailRequest { Message = Message, SaveToSentItems = true };

            // A factory is passed instead of a request, because a retry needs a new
            // HttpRequestMessage. The same instance cannot be sent twice.
            using (var response = SendRequest(Settings, () => NewRequest(HttpMethod.Post, BaseUrl + "/sendMail", Json.ToJson(request))))
            {
                EnsureSuccess(response, "sendMail");
            }
        }

        // Create a draft, attach each file via an upload session, then send the draft.
        private static void SendWithLargeAttachment(MailerSettings Settings, string BaseUrl, GraphMessage Message, List<GraphFileAttachment> Attachments)
        {
            string draftId;

            // Create the draft without attachments
            using (var response = SendRequest(Settings, () => NewRequest(HttpMethod.Post, BaseUrl + "/messages", Json.ToJson(Message))))
            {
                EnsureSuccess(response, "create draft");
                string json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                var draft = Json.FromJson<GraphDraftResponse>(json);
                draftId = draft.Id;
            }

            // Attach each file via an upload session
            foreach (GraphFileAttachment attachment in Attachments)
            {
                byte[] bytes = Convert.FromBase64String(attachment.ContentBytes);

                // Avoid the overhead of a session when the attachment is small after all
                if (bytes.Length <= SmallAttachmentThreshold)
                {
                    using (var response = SendRequest(Settings, () => NewRequest(HttpMethod.Post,
                        BaseUrl + "/messages/" + draftId + "/attachments", Json.ToJson(attachment))))
                    {
                        EnsureSuccess(response, "attach " + attachment.Name);
                        // Leaving the using block through continue disposes the response before
                        // the next attachment.
                        continue;
                    }
                }

                // Inline images keep their Content-ID here, so cid: references in the body still
                // resolve.
                UploadInSession(Settings, BaseUrl, draftId, attachment.Name, bytes, attachment.IsInline, attachment.ContentId);
            }

            // Send the draft
            using (var response = SendRequest(Settings, () => NewRequest(HttpMethod.Post, BaseUrl + "/messages/" + draftId + "/send", null)))
            {
                EnsureSuccess(response, "send draft");
            }
        }

        // Upload an attachment to a draft using an upload session, in fixed-size chunks.
        private static void UploadInSession(MailerSettings Settings, string BaseUrl, string DraftId, string Name, byte[] Content, bool IsInline, string ContentId)
        {
            const int chunkSize = UploadChunkSize;
            int length = Content.Length;

            // Create the upload session
            string uploadUrl;
            var sessionRequest = new GraphUploadSessionRequest
            {
                AttachmentItem = new GraphAttachmentItem { AttachmentType = "file", Name = Name, Size = length, IsInline = IsInline, ContentId = ContentId }
            };

            // The session must be created on the draft before any chunk is PUT to the returned
            // uploadUrl.
            using (var response = SendRequest(Settings, () => NewRequest(HttpMethod.Post,
                BaseUrl + "/messages/" + DraftId + "/attachments/createUploadSession", Json.ToJson(sessionRequest))))
            {
                EnsureSuccess(response, "create upload session for " + Name);
                string json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                uploadUrl = Json.FromJson<GraphUploadSession>(json).UploadUrl;
            }

            // Upload the file in chunks, each with its Content-Range header
            int offset = 0;
            while (offset < length)
            {
                int chunk = Math.Min(chunkSize, length - offset);
                byte[] part = new byte[chunk];
                Array.Copy(Content, offset, part, 0, chunk);

                // Chunks go straight to uploadUrl with no bearer token and without SendRequest. A
                // throttled chunk is therefore not retried.
                using (var request = new HttpRequestMessage(HttpMethod.Put, uploadUrl))
                {
                    request.Content = new ByteArrayContent(part);
                    // Content-Range is inclusive. For a 5,000,000-byte file the ranges are
                    // 0-3276799/5000000, then 3276800-4999999/5000000.
                    request.Content.Headers.ContentRange = new ContentRangeHeaderValue(offset, offset + chunk - 1, length);

                    using (HttpResponseMessage response = _http.SendAsync(request).GetAwaiter().GetResult())
                    {
                        EnsureSuccess(response, "upload " + Name);
                    }
                }

                // Adding the full chunk size always takes the last chunk's offset past the end,
                // which ends the loop.
                offset += chunkSize;
            }
        }

        // Build a JSON request message.
        private static HttpRequestMessage NewRequest(HttpMethod Method, string Url, string Json)
        {
            var request = new HttpRequestMessage(Method, Url);
            if (Json != null)
                request.Content = new StringContent(Json, Encoding.UTF8, "application/json");
            return request;
        }

        // Send the request, fetching the Azure bearer token and retrying
        // throttled (429) or transient (503) responses.
        private static HttpResponseMessage SendRequest(MailerSettings Settings, Func<HttpRequestMessage> BuildRequest)
        {
            HttpResponseMessage response = SendAuthorized(Settings, BuildRequest);

            // Retry once on throttling or transient errors
            if ((response.StatusCode == (System.Net.HttpStatusCode)429 ||
                (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)))
            {
                TimeSpan wait = TimeSpan.FromSeconds(5);
                // Only the delta form of Retry-After is used. A date form falls back to the
                // 5-second default.
                if (response.Headers.RetryAfter != null && response.Headers.RetryAfter.Delta.HasValue)
                    wait = response.Headers.RetryAfter.Delta.Value;
                // The wait is capped at 30 seconds, so a large Retry-After cannot block the
                // calling thread for long.
                if (wait > TimeSpan.FromSeconds(30)) wait = TimeSpan.FromSeconds(30);

                // The throttled response is disposed before the retry replaces it, so its
                // connection is released.
                response.Dispose();
                System.Threading.Thread.Sleep(wait);

                response = SendAuthorized(Settings, BuildRequest);
            }

            return response;
        }

        // Send one request using a cached bearer token for the tenant.
        private static HttpResponseMessage SendAuthorized(MailerSettings Settings, Func<HttpRequestMessage> BuildRequest)
        {
            // A token is requested on every attempt, so a retry also passes through
            // Tokens.GetAccessToken.
            string token = Tokens.GetAccessToken(Settings.OAuthTenantID, Settings.OAuthClientID, Settings.OAuthClientSecret);

            var request = BuildRequest();
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            return _http.SendAsync(request).GetAwaiter().GetResult();
        }

        private static void EnsureSuccess(HttpResponseMessage Response, string Operation)
        {
            if (!Response.IsSuccessStatusCode)
            {
                string body = "";
                // A body that cannot be read is ignored, so the status code is still reported in
                // the exception.
                try { body = Response.Content.ReadAsStringAsync().GetAwaiter().GetResult(); }
                catch { }

                throw new ApplicationException($"Microsoft Graph {Operation} failed ({(int)Response.StatusCode} {Response.ReasonPhrase}): {body}");
            }
        }
    }

    // Microsoft Graph JSON DTOs. Only the fields Graph requires are mapped.

    [DataContract]
    internal class GraphTokenResponse
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }
    }

    [DataContract]
    internal class GraphSendMailRequest
    {
        [DataMember(Name = "message")]
        public GraphMessage Message { get; set; }

        [DataMember(Name = "saveToSentItems")]
        public bool SaveToSentItems { get; set; }
    }

    [DataContract]
    internal class GraphMessage
    {
        [DataMember(Name = "subject")]
        public string Subject { get; set; }

        [DataMember(Name = "body")]
        public GraphItemBody Body { get; set; }

        [DataMember(Name = "toRecipients")]
        public List<GraphRecipient> ToRecipients { get; set; }

        [DataMember(Name = "ccRecipients", EmitDefaultValue = false)]
        public List<GraphRecipient> CCRecipients { get; set; }

        [DataMember(Name = "bccRecipients", EmitDefaultValue = false)]
        public List<GraphRecipient> BCCRecipients { get; set; }

        [DataMember(Name = "attachments", EmitDefaultValue = false)]
        public List<GraphFileAttachment> Attachments { get; set; }
    }

    [DataContract]
    internal class GraphItemBody
    {
        [DataMember(Name = "contentType")]
        public string ContentType { get; set; }

        [DataMember(Name = "content")]
        public string Content { get; set; }
    }

    [DataContract]
    internal class GraphRecipient
    {
        [DataMember(Name = "emailAddress")]
        public GraphEmailAddress EmailAddress { get; set; }

        public GraphRecipient()
        {
        }

        public GraphRecipient(string Address)
        {
            EmailAddress = new GraphEmailAddress { Address = Address };
        }
    }

    [DataContract]
    internal class GraphEmailAddress
    {
        [DataMember(Name = "address")]
        public string Address { get; set; }
    }

    [DataContract]
    internal class GraphFileAttachment
    {
        /// <summary>
        /// Graph needs this type discriminator on each attachment, so it defaults to
        /// fileAttachment.
        /// </summary>
        [DataMember(Name = "@odata.type")]
        public string OdataType { get; set; } = "#microsoft.graph.fileAttachment";

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "contentType", EmitDefaultValue = false)]
        public string ContentType { get; set; }

        [DataMember(Name = "contentBytes")]
        public string ContentBytes { get; set; }

        /// <summary>
        /// With EmitDefaultValue=false, false is left out and only inline attachments send
        /// isInline.
        /// </summary>
        [DataMember(Name = "isInline", EmitDefaultValue = false)]
        public bool IsInline { get; set; }

        [DataMember(Name = "contentId", EmitDefaultValue = false)]
        public string ContentId { get; set; }
    }

    [DataContract]
    internal class GraphDraftResponse
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    [DataContract]
    internal class GraphUploadSessionRequest
    {
        [DataMember(Name = "AttachmentItem")]
        public GraphAttachmentItem AttachmentItem { get; set; }
    }

    [DataContract]
    internal class GraphAttachmentItem
    {
        [DataMember(Name = "attachmentType")]
        public string AttachmentType { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "size")]
        public long Size { get; set; }

        [DataMember(Name = "isInline", EmitDefaultValue = false)]
        public bool IsInline { get; set; }

        [DataMember(Name = "contentId", EmitDefaultValue = false)]
        public string ContentId { get; set; }
    }

    [DataContract]
    internal class GraphUploadSession
    {
        [DataMember(Name = "uploadUrl")]
        public string UploadUrl { get; set; }
    }
}

// Small helpers to (de)serialize the Graph JSON DTOs.
internal static class Json
{
    /// <summary>
    /// The serializer is built for the static type T, so members exist only on a runtime subtype
    /// are not written.
    /// </summary>
    public static string ToJson<T>(T Value)
    {
        using (var stream = new System.IO.MemoryStream())
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            serializer.WriteObject(stream, Value);
            // DataContractJsonSerializer writes UTF-8, so decoding with UTF8 gives back the same
            // JSON text.
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    public static T FromJson<T>(string Json)
    {
        using (var stream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(Json)))
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            return (T)serializer.ReadObject(stream);
        }
    }
}
