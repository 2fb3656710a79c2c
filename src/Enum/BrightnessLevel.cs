namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Reader brightness on the 0 to 100 scale of the brightness sliders; 100 leaves the page
    /// undimmed.
    /// </summary>
    public class BrightnessLevel
    {
        public static readonly BrightnessLevel DefaultBrigthtness = new BrightnessLevel(100);

        private BrightnessLevel(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }
    }
}
