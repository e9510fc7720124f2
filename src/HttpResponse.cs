/*
 * Reply envelope with code, message and error; the generic form adds typed data.
 */
using System;

[Serializable]
public class HttpResponse
{
    public int code;
    public string message;
    public string error;
}

[Serializable]
public class HttpResponse<T> : HttpResponse
{
    public T data;
}
