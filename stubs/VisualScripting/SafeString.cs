// Stand-in for Unity Visual Scripting: the null-safe ToSafeString extension.
namespace Unity.VisualScripting
{
    public static class SafeStringExtensions
    {
        public static string ToSafeString(this object value) => value == null ? "null" : value.ToString();
    }
}
