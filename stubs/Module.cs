// Stand-in for the launcher's hidden-string layer. The real Module decodes the program's own
// strings from a key; this one decodes nothing and only hands back the key's decimal text, so
// the code around each call runs without any string of the product being written down.
internal static class Module
{
    internal static T dn<T>(uint key) => Text<T>(key);

    internal static T dp<T>(uint key) => Text<T>(key);

    internal static T dq<T>(uint key) => Text<T>(key);

    internal static T dr<T>(uint key) => Text<T>(key);

    internal static T ds<T>(uint key) => Text<T>(key);

    private static T Text<T>(uint key) => (T)(object)key.ToString();
}
