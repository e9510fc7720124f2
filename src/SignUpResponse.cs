/// <summary>
/// Sign-up reply: an error text, a code and the user data as UserLoad.
/// </summary>
public class SignUpResponse
{
    public string error;
    public int code;
    public UserLoad data;
}
