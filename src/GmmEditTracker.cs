namespace TormeRa
{
    /// <summary>
    /// One edited value of a list: what it was and what it is now. An empty original value is
    /// an added item, an empty new value a removed one.
    /// </summary>
    public class GmmEditTracker
    {
        public string originalValue;
        public string newValue;

        public GmmEditTracker(string argOriginalValue, string argNewValue)
        {
            originalValue = argOriginalValue;
            newValue = argNewValue;
        }

        public bool isChanged()
        {
            return (originalValue ?? "") != (newValue ?? "");
        }
    }
}
