/*
 * Declares an empty public class with no members and no behavior.
 */
namespace galneLin
{
    public class RestAPICertificateInit
    {
        
    }
}
