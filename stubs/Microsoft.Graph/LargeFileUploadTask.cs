/*
 * Stand-in for the Microsoft Graph client library (see GraphClient.cs for why): sending a file to
 * an upload session in slices, and reading the query of a sign-in redirect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public class UploadResult<T>
    {
        public bool UploadSucceeded { get; set; }
    }

    /// <summary>
    /// PUTs the stream to the session's UploadUrl in slices of maxSliceSize bytes with a
    /// Content-Range header. The URL carries its own authorization, so no Authorization header is
    /// sent.
    /// </summary>
    public class LargeFileUploadTask<T>
    {
        private readonly UploadSession uploadSession;
        private readonly Stream uploadStream;
        private readonly int maxSliceSize;

        public LargeFileUploadTask(UploadSession uploadSession, Stream uploadStream, int maxSliceSize)
        {
            this.uploadSession = uploadSession;
            this.uploadStream = uploadStream;
            this.maxSliceSize = maxSliceSize;
        }

        /// <summary>
        /// Each slice is tried up to maxTries times; a slice that still fails throws
        /// ServiceException. The bytes sent so far are reported after each slice. The upload
        /// succeeded when the last slice answers with the item rather than the next ranges.
        /// </summary>
        public async Task<UploadResult<T>> UploadAsync(IProgress<long> progress = null, int maxTries = 3)
        {
            long total = uploadStream.Length;
            var result = new UploadResult<T>();
            for (long sent = 0; sent < total;) {
                var slice = new byte[(int)Math.Min(maxSliceSize, total - sent)];
                uploadStream.Position = sent;
                for (int read = 0; read < slice.Length;) {
                    read += await uploadStream.ReadAsync(slice, read, slice.Length - read);
                }
                string body = null;
                for (int attempt = 1; body == null; ++attempt) {
                    var content = new ByteArrayContent(slice);
                    content.Headers.ContentRange = new ContentRangeHeaderValue(sent, sent + slice.Length - 1, total);
                    try {
                        body = await GraphServiceClient.SendAsync(null, HttpMethod.Put, uploadSession.UploadUrl, content, CancellationToken.None);
                    } catch (ServiceException) when (attempt < maxTries) {
                    }
                }
                sent += slice.Length;
                progress?.Report(sent);
                result.UploadSucceeded = sent == total && JObject.Parse(body)["id"] != null;
            }
            return result;
        }

        /// <summary>Ends the session; the server drops what it received.</summary>
        public Task DeleteSessionAsync()
        {
            return GraphServiceClient.SendAsync(null, HttpMethod.Delete, uploadSession.UploadUrl, null, CancellationToken.None);
        }
    }

    public static class UrlHelper
    {
        /// <summary>The URI's query as decoded names and values.</summary>
        public static IDictionary<string, string> GetQueryOptions(Uri resultUri)
        {
            var options = new Dictionary<string, string>();
            foreach (string pair in resultUri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
                string[] parts = pair.Split(new[] { '=' }, 2);
                options[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : string.Empty;
            }
            return options;
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}
