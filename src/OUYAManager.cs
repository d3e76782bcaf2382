/// <summary>
/// The OUYA platform's manager; it takes part in the managers' set.
/// </summary>
public class OUYAManager : Manager {
}
