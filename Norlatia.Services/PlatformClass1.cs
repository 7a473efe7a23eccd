/*
 * Declares an empty public class with no members or behavior.
 */
namespace Norlatia.Services;
public class PlatformClass1
{
}
