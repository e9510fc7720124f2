/*
 * Sends JSON web requests and file downloads with UnityWebRequest coroutines. A relative URL is
 * appended to a fixed API base. Request data becomes a query string for GET and DELETE, and when
 * no options are given, or a JSON body for other methods. AddHeaders supplies a JSON content type
 * and a bearer token unless the caller set them. SendRequest reports once through its callback,
 * and DownloadFile does too unless cancelled. Each waiter class starts one of these coroutines on
 * construction and stops waiting once the callback sets Result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System.Reflection;
using System.Threading;

public class HttpUtil
{
  public enum HttpMethod
  {
    GET,
    POST,
    PUT,
    DELETE,
    PATCH,
  }

  public class SendRequestOptions
  {
    public HttpMethod Method { get; set; }
    public object Data { get; set; }
    public int Timeout { get; set; } = 30;
    public Dictionary<string, string> Headers;
    /// <summary>
    /// Receives progress from 0 to 1, bytes received, and the Content-Length total, which is 0
    /// while unknown; only DownloadFile calls it.
    /// </summary>
    public System.Action<float, long, long> OnProgress;
  }

  /// <summary>
  /// Only these results count as failures; Success and any other value are reported as success.
  /// </summary>
  public static List<UnityWebRequest.Result> HttpErrors = new List<UnityWebRequest.Result>()
  {
    UnityWebRequest.Result.ConnectionError,
    UnityWebRequest.Result.DataProcessingError,
    UnityWebRequest.Result.ProtocolError,
  };

  /// <summary>
  /// Flattens an object into escaped key=value pairs joined by '&amp;' and trims the trailing
  /// '&amp;'. For new { Page = 2, Tags = new[] { "a", "b" } } it yields Page=2, Tags%5B0%5D=a and
  /// Tags%5B1%5D=b, because keys are escaped too.
  /// </summary>
  public static string ToQueryString(object obj, string prefix = "")
  {
    if (obj == null) return string.Empty;

    StringBuilder sb = new StringBuilder();

    FlattenObject(obj, prefix, sb);

    string result = sb.ToString().Trim('&');
    return result;
  }

  private static void FlattenObject(object obj, string prefix, StringBuilder sb)
  {
    if (obj == null) return;

    Type type = obj.GetType();

    // chuyển đổi nếu là kiểu cơ bản hoặc không thể tách
    if (type.IsPrimitive || type.IsEnum || obj is string || obj is decimal || obj is DateTime)
    {
      // Null members never reach here, so they produce no key at all. A top-level scalar has an
      // empty prefix and comes out as "=value".
      sb.Append(Uri.EscapeDataString(prefix)).Append("=").Append(Uri.EscapeDataString(obj.ToString())).Append("&");
      return;
    }

    // chuyển đổi nếu là tập hợp
    if (obj is IEnumerable enumerable && !(obj is string))
    {
      int index = 0;

      foreach (var item in enumerable)
      {
        FlattenObject(item, $"{prefix}[{index}]", sb);
        index++;
      }

      return;
    }

    // Chuyển đổi tất cả các trường và thuộc tính
    var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
    // Public fields are written before public properties, and each member's name is joined to its
    // parent key with a dot, as in Filter.Name.
    foreach (var field in fields)
    {
      var fieldValue = field.GetValue(obj);
      string fieldPrefix = string.IsNullOrEmpty(prefix) ? field.Name : $"{prefix}.{field.Name}";
      FlattenObject(fieldValue, fieldPrefix, sb);
    }

    var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
    foreach (var prop in properties)
    {
      if (!prop.CanRead) continue;
      var propValue = prop.GetValue(obj);
      string propPrefix = string.IsNullOrEmpty(prefix) ? prop.Name : $"{prefix}.{prop.Name}";
      FlattenObject(propValue, propPrefix, sb);
    }
  }

  public static bool IsAbsoluteUrl(string url)
  {
    return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
        || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
  }

  static void AddHeaders(UnityWebRequest webRequest, SendRequestOptions options)
  {
    // Copies the caller's headers, so the defaults below never modify options.Headers. Keys are
    // matched case-sensitively, so a caller's "content-type" does not stop "Content-Type" from
    // being added.
    var headers = options?.Headers != null ? new Dictionary<string, string>(options.Headers) : new Dictionary<string, string>();

    if (!headers.ContainsKey("Content-Type"))
    {
      headers.Add("Content-Type", "application/json");
    }

    if (!headers.ContainsKey("Authorization"))
    {
      // A bearer token is added only when GetUser returns a user.
      var user = AppManager.Instance.GetUser();

      if (user != null)
      {
        headers.Add("Authorization", $"Bearer {user.token}");
      }
    }

    foreach (var key in headers.Keys)
    {
      webRequest.SetRequestHeader(key, headers[key]);
    }
  }

  static IEnumerator SendRequest(string url, SendRequestOptions options, Action<HttpResult<string>> onDone)
  {
    // The concatenation adds no slash, so a relative url must look like "/users" rather than
    // "users".
    var newUrl = IsAbsoluteUrl(url) ? url : $"http://apiv2.example:8080/api{url}";

    // With no options the request is a GET, so Data goes into the query string. An existing '?'
    // switches the joiner to '&'.
    if (options == null || options.Method == HttpMethod.GET || options.Method == HttpMethod.DELETE)
    {
      var queryString = ToQueryString(options?.Data);

      if (!string.IsNullOrEmpty(queryString))
      {
        newUrl = newUrl + (newUrl.Contains("?") ? "&" : "?") + queryString;
      }
    }

    using (var webRequest = new UnityWebRequest(newUrl, (options?.Method ?? HttpMethod.GET).ToString())
    {
      timeout = options?.Timeout ?? 30,
    })
    {
      AddHeaders(webRequest, options);

      // A body is sent only for POST, PUT and PATCH, as UTF-8 JsonUtility output. With null Data
      // no upload handler is set.
      if (!(options == null || options.Method == HttpMethod.GET || options.Method == HttpMethod.DELETE))
      {
        if (options?.Data != null)
        {
          var json = JsonUtility.ToJson(options.Data);
          var requestBytes = Encoding.UTF8.GetBytes(json);

          webRequest.uploadHandler = new UploadHandlerRaw(requestBytes);
        }
      }

      webRequest.downloadHandler = new DownloadHandlerBuffer();

      yield return webRequest.SendWebRequest();
      
      // An HTTP status such as 404 gives ProtocolError, so it is reported as an error with the
      // status in Code.
      if (HttpErrors.Contains(webRequest.result))
      {
        onDone?.Invoke(new()
        {
          Code = webRequest.responseCode,
          Error = true,
          Message = webRequest.error,
        });
      }
      else
      {
        onDone?.Invoke(new()
        {
          Code = webRequest.responseCode,
          Error = false,
          Message = "",
          Data = webRequest.downloadHandler.text,
        });
      }
    }
  }

  public static IEnumerator DownloadFile(
      string url,
      string path,
      SendRequestOptions options,
      Action<HttpResult> onDone = null,
      CancellationToken cancellationToken = default
  )
  {
    // Data always becomes query parameters here, because the download is always a GET.
    var newUrl = IsAbsoluteUrl(url) ? url : $"http://apiv2.example:8080/api{url}";

    {
      var queryString = ToQueryString(options?.Data);

      if (!string.IsNullOrEmpty(queryString))
      {
        newUrl = newUrl + (newUrl.Contains("?") ? "&" : "?") + queryString;
      }
    }

    using UnityWebRequest webRequest = new(url: newUrl, method: "GET")
    {
      downloadHandler = new DownloadHandlerFile(path)
      {
        removeFileOnAbort = true
      },
      disposeDownloadHandlerOnDispose = true
    };

    AddHeaders(webRequest, options);

    var op = webRequest.SendWebRequest();

    long expectedBytes = 0;

    // Polls once per frame. Cancelling aborts the request, which deletes the partial file through
    // removeFileOnAbort, and ends the coroutine without calling onDone.
    while (!op.isDone)
    {
      if (cancellationToken.IsCancellationRequested)
      {
        webRequest.Abort();
        yield break;
      }

      // Keeps reading until the header parses; if it is missing or malformed, the total stays 0.
      if (expectedBytes == 0)
      {
        var content = webRequest.GetResponseHeader("Content-Length");
        if (!string.IsNullOrEmpty(content))
        {
          long.TryParse(content, out expectedBytes);
        }
      }

      options?.OnProgress?.Invoke(webRequest.downloadProgress, (long)webRequest.downloadedBytes, expectedBytes);
      yield return null;
    }

    // Sends expectedBytes for both counts, so this is (1, 0, 0) when the size was never known.
    options?.OnProgress?.Invoke(1f, expectedBytes, expectedBytes);

    onDone?.Invoke(new HttpResult<string>()
    {
      Code = webRequest.responseCode,
      Error = HttpErrors.Contains(webRequest.result),
      Message = webRequest.error
    });
  }

  public class RequestWaiter : CustomYieldInstruction
  {
    public HttpResult Result { get; private set; }
    public bool IsDone { get; private set; }

    public RequestWaiter(string url, SendRequestOptions options = null)
    {
      // The request starts immediately, not when the waiter is yielded.
      AppManager.Instance.StartCoroutine(SendRequest(url, options, HandleResponse));
    }

    public override bool keepWaiting
    {
      get
      {
        return !IsDone;
      }
    }

    private void HandleResponse(HttpResult res)
    {
      Result = res;
      IsDone = true;
    }
  }

  public class RequestWaiter<T> : CustomYieldInstruction
  {
    public HttpResult<T> Result { get; private set; }
    public bool IsDone { get; private set; }

    public RequestWaiter(string url, SendRequestOptions options = null)
    {
      AppManager.Instance.StartCoroutine(SendRequest(url, options, HandleResponse));
    }

    public override bool keepWaiting
    {
      get
      {
        return !IsDone;
      }
    }

    // Response data
    public T ResponseData
    {
      get
      {
        // Result is null until HandleResponse runs, so read this only after waiting finishes.
        return Result.Data;
      }
    }

    private void HandleResponse(HttpResult<string> res)
    {
      Result = new HttpResult<T>()
      {
        Error = res.Error,
        Code = res.Code,
        Message = res.Message,
      };
      try
      {
        // Error bodies are not parsed, so Data stays default(T); success bodies must fit a type
        // JsonUtility can fill.
        Result.Data = res.Error ? default(T) : JsonUtility.FromJson<T>(res.Data);
      }
      catch (ArgumentException e)
      {
        // A body that is not JSON is a failed request, not one that never ends.
        Result.Error = true;
        Result.Message = e.Message;
      }
      IsDone = true;
    }
  }

  public class DownloadWaiter : CustomYieldInstruction
  {
    public HttpResult Result { get; private set; }
    public bool IsDone { get; private set; }

    public DownloadWaiter(string url, string path, SendRequestOptions options = null)
    {
      // No cancellation token is passed, so this waiter always gets its callback.
      AppManager.Instance.StartCoroutine(DownloadFile(url, path, options, HandleResponse));
    }

    public override bool keepWaiting
    {
      get
      {
        return !IsDone;
      }
    }

    private void HandleResponse(HttpResult res)
    {
      Result = res;
      IsDone = true;
    }
  }
}
