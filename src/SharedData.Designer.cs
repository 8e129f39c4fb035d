class SharedData {
    internal static global::System.Collections.Generic.Dictionary<string, int> errorDictionary;
}
