/// <summary>
/// Groups sign-up form data with the grade, role, school, district and province chosen for it.
/// </summary>
public class PreSignUpEvent
{
    public SignUpData SignUpData { get; set; }
    public Grade Grade { get; set; }
    public Role Role { get; set; }
    public School School { get; set; }
    public District District { get; set; }
    public Province Province { get; set; }
}
