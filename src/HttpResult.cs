/// <summary>
/// Call outcome with error flag, message and code; the generic form adds typed Data.
/// </summary>
public class HttpResult
{
    public bool Error { get; set; }
    public string Message { get; set; }
    public long Code { get; set; }
}

public class HttpResult<T> : HttpResult
{
    public T Data { get; set; }
}
