using System.Reflection;

namespace ExtraBackup.Tests
{
    /// <summary>
    /// Reads the tray form's private parts.
    /// </summary>
    public static class Tray
    {
        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }
    }
}
