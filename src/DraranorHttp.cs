/*
 * Runs an HttpWebRequest asynchronously so that Unity code can wait on it without blocking. Every
 * Request overload ends up in Request(HttpWebRequest, ...). That overload starts the upload or
 * response callbacks and a coroutine. The callbacks write any body, then fill response,
 * errorMessage and either text or bytes, and finally set completeEvent. The coroutine polls that
 * event each frame and aborts the request after timeout seconds of unscaled time. After completion
 * it calls onResponse once and then closes the response. Results should therefore be read inside
 * onResponse.
 */
using System;
using System.Net;
using System.Threading;
using System.Collections;

using System.Collections.Generic;
using MiniJSON;
using System.Text;
using System.IO;

using System.Globalization;
using UnityEngine;

public class DraranorHttp
{
    /// <summary>
    /// Cache for the User-Agent header, filled on first use by the userAgent property.
    /// </summary>
    static string userAgent_;
    HttpWebRequest request;
    byte[] data;

    public HttpWebResponse response;
    /// <summary>
    /// Only a WebException sets this, so after other failures it keeps its default value.
    /// </summary>
    public WebExceptionStatus webException;
    public string errorMessage;
    public byte[] bytes;
    public string text;
    /// <summary>
    /// Set by either callback when the request ends. It is polled by WaitForCompletion, which then
    /// closes it and sets it to null.
    /// </summary>
    EventWaitHandle completeEvent;
    public Action<DraranorHttp> onResponse;
    /// <summary>
    /// Seconds, measured by WaitForCompletion against Time.unscaledTime.
    /// </summary>
    public int timeout = DEFAULT_TIMEOUT;
    const int DEFAULT_TIMEOUT = 20;

    public DraranorHttp()
    {
    }

    static string GenerateUserAgentString()
    {
        // Produces "Name/version (platform)" with spaces removed from the product name. For
        // example, product "My Game", version 1.2 on Android gives "MyGame/1.2 (Android)".
        string appName = Application.productName.Replace(" ", string.Empty);
        // IPhonePlayer is reported as "iOS"; every other platform uses its enum name.
        string platformName = Application.platform != RuntimePlatform.IPhonePlayer ? Application.platform.ToString() : "iOS";
        return string.Format("{0}/{1} ({2})", appName, Application.version, platformName);
    }

    static string userAgent
    {
        get
        {
            if (string.IsNullOrEmpty(userAgent_))
            {
                userAgent_ = GenerateUserAgentString();
            }
            return userAgent_;
        }
    }

    public static string DateString(DateTime dateTime)
    {
        // The "r" format does not convert to UTC by itself, so local times are converted first.
        // Utc and Unspecified values are formatted as given.
        if (dateTime.Kind == DateTimeKind.Local)
        {
            dateTime = dateTime.ToUniversalTime();
        }
        return dateTime.ToString("r");
    }

    public static bool TryParseDate(string dateString, out DateTime result)
    {
        System.Globalization.CultureInfo provider = CultureInfo.InvariantCulture;
        // Accepts only the RFC 1123 pattern used by DateString. The result is returned as a UTC
        // DateTime.
        return DateTime.TryParseExact(dateString, "r", provider, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result);
    }

    static void AttachHeaders(HttpWebRequest request)
    {
        request.UserAgent = userAgent;
        request.Headers.Add("Accept-Language", Translation.Language);
    }

    public static DraranorHttp Request(string method, string uri, string content, string contentType = null)
    {
        // A string body is sent as UTF-8, with "text/plain" unless a content type is given.
        return Request(method, uri, System.Text.Encoding.UTF8.GetBytes(content), contentType == null ? "text/plain" : contentType);
    }

    public static DraranorHttp Request(string method, string uri, byte[] content = null, string contentType = null)
    {
        HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
        request.Method = method;
        // A null content sends no body and goes straight to the response.
        return Request(request, content, contentType);
    }

    public static DraranorHttp Request(string method, string uri, Dictionary<string, string> headers)
    {
        HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
        request.Method = method;
        foreach (var entry in headers)
        {
            request.Headers.Add(entry.Key, entry.Value);
        }
        // Sends only the headers given here plus those added by AttachHeaders, with no body.
        return Request(request, null, null);
    }

    /// <summary>
    /// json must be exactly a string (a URI) or a Dictionary&lt;string, object&gt;. A null json
    /// throws at GetType. Any other type leaves request null and throws below. For example, {"uri":
    /// u, "body": {"a": 1}} sends the body as JSON with "application/json" and defaults the method
    /// to POST.
    /// </summary>
    public static DraranorHttp Request(object json, byte[] content = null, string contentType = null)
    {
        HttpWebRequest request = null;
        int timeout = DEFAULT_TIMEOUT;
        if (json.GetType() == typeof(string))
        {
            request = WebRequest.Create(json as string) as HttpWebRequest;
            request.Method = content != null ? "POST" : "GET";
        }
        else if (json.GetType() == typeof(Dictionary<string, object>))
        {
            var jsonDict = json as Dictionary<string, object>;
            // "uri" is required; the dictionary indexer throws if it is missing.
            request = WebRequest.Create(jsonDict["uri"] as string) as HttpWebRequest;
            object httpHeaders;
            if (jsonDict.TryGetValue("headers", out httpHeaders))
            {
                foreach (var entry in httpHeaders as Dictionary<string, object>)
                {
                    // Values are converted with ToString, so numeric header values from parsed
                    // JSON are accepted.
                    request.Headers.Add(entry.Key, entry.Value.ToString());
                }
            }
            object referer;
            if (jsonDict.TryGetValue("referer", out referer))
            {
                request.Referer = referer as string;
            }
            object range;
            if (jsonDict.TryGetValue("range", out range))
            {
                // Convert.ToInt32 accepts the long or double values a JSON parser yields. Without
                // "rangeEnd" the range is open-ended from rangeStart.
                int rangeStart = Convert.ToInt32(range);
                object rangeEnd;
                if (jsonDict.TryGetValue("rangeEnd", out rangeEnd))
                {
                    request.AddRange(rangeStart, Convert.ToInt32(rangeEnd));
                }
                else
                {
                    request.AddRange(rangeStart);
                }
            }
            object postContentType;
            if (jsonDict.TryGetValue("contentType", out postContentType))
            {
                // A "contentType" entry overrides the argument. The body defaults below apply only
                // if the content type is still empty.
                contentType = postContentType as string;
            }
            object postBody;
            if (jsonDict.TryGetValue("body", out postBody))
            {
                // A string body is sent as-is; any other value is serialized with Json.Serialize.
                if (postBody.GetType() == typeof(string))
                {
                    content = System.Text.Encoding.UTF8.GetBytes(postBody as string);
                    if (string.IsNullOrEmpty(contentType))
                    {
                        contentType = "text/plain";
                    }
                }
                else
                {
                    content = System.Text.Encoding.UTF8.GetBytes(Json.Serialize(postBody));
                    if (string.IsNullOrEmpty(contentType))
                    {
                        contentType = "application/json";
                    }
                }
            }
            object method;
            if (jsonDict.TryGetValue("method", out method))
            {
                request.Method = method as string;
                if (request.Method == "GET")
                {
                    // An explicit GET drops any body, so no request stream is opened.
                    content = null;
                }
            }
            else
            {
                // Without "method", the presence of a body decides between POST and GET.
                request.Method = content != null ? "POST" : "GET";
            }
            object timeoutSeconds;
            if (jsonDict.TryGetValue("timeout", out timeoutSeconds))
            {
                timeout = Convert.ToInt32(timeoutSeconds);
            }
        }
        if (request == null)
        {
            throw new InvalidOperationException();
        }
        DraranorHttp spongeRequest = Request(request, content, contentType);
        // This is assigned after the coroutine has started. WaitForCompletion reads timeout on
        // every frame, so the value still takes effect.
        spongeRequest.timeout = timeout;
        return spongeRequest;
    }

    public static DraranorHttp Request(HttpWebRequest request, byte[] data = null, string contentType = null)
    {
        // DraranorHttpCert.Init runs before every request, and AttachHeaders then adds the
        // User-Agent and Accept-Language headers.
        DraranorHttpCert.Init();
        AttachHeaders(request);
        DraranorHttp spongeRequest = new DraranorHttp();
        spongeRequest.request = request;
        // The event starts unset; one of the callbacks sets it.
        spongeRequest.completeEvent = new ManualResetEvent(false);
        if (data != null)
        {
            spongeRequest.data = data;
            // Content length and type must be set before the request stream is opened. The type
            // defaults to "application/binary".
            request.ContentLength = data.Length;
            request.ContentType = contentType == null ? "application/binary" : contentType;
            request.BeginGetRequestStream(new AsyncCallback(RequestStreamCallback), spongeRequest);
        }
        else
        {
            request.BeginGetResponse(new AsyncCallback(ResponseCallback), spongeRequest);
        }
        // Uses StartCoroutine and Time, so these requests are started from Unity's main thread.
        Global.instance.StartCoroutine(spongeRequest.WaitForCompletion());
        return spongeRequest;
    }

    public void Abort()
    {
        // The pending callback then catches the failure, records it and sets completeEvent.
        request.Abort();
    }

    IEnumerator WaitForCompletion()
    {
        var startTime = Time.unscaledTime;
        // WaitOne(0) only tests the event, so the frame is not blocked. For example, with timeout
        // 20 and a start time of 5.0, Abort is called on every frame from about 25.0 until the
        // callback sets the event.
        while (!completeEvent.WaitOne(0))
        {
            if (Time.unscaledTime - startTime > timeout)
            {
                request.Abort();
            }
            yield return null;
        }
        completeEvent.Close();
        completeEvent = null;
        if (onResponse != null)
        {
            try
            {
                // Exceptions from onResponse are swallowed so that the response is still closed
                // below.
                onResponse(this);
            }
            catch (Exception)
            {
            }
        }
        if (response != null)
        {
            // Closed after onResponse returns. Headers or the stream must be read inside the
            // handler; text and bytes are already buffered.
            response.Close();
        }
    }

    static void RequestStreamCallback(IAsyncResult asyncResult)
    {
        DraranorHttp spongeRequest = asyncResult.AsyncState as DraranorHttp;
        try
        {
            using (Stream stream = spongeRequest.request.EndGetRequestStream(asyncResult))
            {
                // Writes the whole body and then releases the buffer before asking for the
                // response.
                stream.Write(spongeRequest.data, 0, spongeRequest.data.Length);
                stream.Close();
                spongeRequest.data = null;
            }
            spongeRequest.request.BeginGetResponse(new AsyncCallback(ResponseCallback), spongeRequest);
        }
        catch (Exception e)
        {
            // Failures here end the request with only errorMessage set; no response is requested.
            spongeRequest.errorMessage = e.Message;
            spongeRequest.completeEvent.Set();
        }
    }

    static void ResponseCallback(IAsyncResult asyncResult)
    {
        DraranorHttp spongeRequest = asyncResult.AsyncState as DraranorHttp;
        HttpWebResponse httpResponse = null;
        try
        {
            httpResponse = spongeRequest.request.EndGetResponse(asyncResult) as HttpWebResponse;
            spongeRequest.response = httpResponse;
        }
        catch (WebException e)
        {
            spongeRequest.errorMessage = e.Message;
            spongeRequest.webException = e.Status;
            if (e.Status == WebExceptionStatus.ProtocolError)
            {
                // For HTTP error statuses the error response is kept so that its status code can
                // be read. Its body is not read, because httpResponse stays null.
                spongeRequest.response = e.Response as HttpWebResponse;
            }
        }
        catch (Exception e)
        {
            spongeRequest.errorMessage = e.Message;
        }
        if (httpResponse != null)
        {
            Stream responseStream = null;
            try
            {
                responseStream = httpResponse.GetResponseStream();
                // Text and JSON bodies are decoded as UTF-8 whatever charset they declare. Other
                // bodies are read into bytes only when Content-Length is positive, so bodies of
                // unknown length leave bytes null.
                if (httpResponse.ContentType.StartsWith("text/") || httpResponse.ContentType.StartsWith("application/json"))
                {
                    using (var streamReader = new StreamReader(responseStream, Encoding.UTF8))
                    {
                        spongeRequest.text = streamReader.ReadToEnd();
                    }
                }
                else if (httpResponse.ContentLength > 0)
                {
                    byte[] bytes = new byte[httpResponse.ContentLength];
                    int offset = 0;
                    // Read can return fewer bytes than asked, so it loops. A zero read before the
                    // buffer is full means the stream ended early.
                    while (offset < bytes.Length)
                    {
                        int read = responseStream.Read(bytes, offset, bytes.Length - offset);
                        if (read == 0)
                        {
                            throw new Exception("stream too short");
                        }
                        offset += read;
                    }
                    spongeRequest.bytes = bytes;
                }
            }
            catch (Exception e)
            {
                spongeRequest.errorMessage = e.Message;
            }
            finally
            {
                if (responseStream != null)
                {
                    responseStream.Dispose();
                }
            }
        }
        // The event is set after success and after the caught failures, which lets
        // WaitForCompletion finish.
        spongeRequest.completeEvent.Set();
    }
}
